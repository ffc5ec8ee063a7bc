/*
 * Holds the art for one object type: image urls, map placement and size, shop weight, and frames
 * keyed by level, where GetLevelInfo picks a frame even for a level that has no entry of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Common.SceneObjectTypes.Info
{
	public class GraphicsTypeInfo
	{
		[Json("u")]
		public string Url;

        [Json("p")]
        public string PreviewUrl;

		[Json("x")]
		public int X;

		[Json("y")]
		public int Y;

        [Json("sx")]
        public int? SizeX;

        [Json("sy")]
        public int? SizeY;

        [Json("sw")]
        public int? ShopWeight;

		[Json("li")]
        public Dictionary<int, GraphicsLevelInfo> LevelDictionary;
	}

	public class GraphicsLevelInfo
	{
		[Json("u")]
		public string FrameName;

		[Json("p")]
		public string AtlasName;

        [Json("ox")]
        public int? OffsetX;

        [Json("oy")]
        public int? OffsetY;
        
        [Json("bx")]
        public int? BrokenOffsetX;

        [Json("by")]
        public int? BrokenOffsetY;
	}

    public static class GraphicsTypeInfoExtension
    {
        /// <summary>
        /// Returns the entry for the exact level if there is one, otherwise the entry for the
        /// highest key not above the level, otherwise the entry for the lowest key. With keys 1, 5
        /// and 10, level 7 gives 5, level 12 gives 10 and level 0 gives 1. It returns null when the
        /// dictionary is null or empty.
        /// </summary>
        public static GraphicsLevelInfo GetLevelInfo(this GraphicsTypeInfo info, int level)
        {
            if (info.LevelDictionary == null)
            {
                return null;
            }

            GraphicsLevelInfo levelInfo;
            if (info.LevelDictionary.TryGetValue(level, out levelInfo))
            {
                return levelInfo;
            }

            var keys = info.LevelDictionary.Keys.ToList();
            if (keys.Count == 0)
            {
                return null;
            }
            // Dictionary keys come in no set order, so they are sorted before the scan.
            keys.Sort();

            var defaultKey = keys[0];

            for (int i = 1; i < keys.Count; i++)
            {
                
                // The scan stops at the first key above the level, so defaultKey holds the largest
                // key at or below the level, or the lowest key when every key is above it.
                if (level < keys[i])
                {
                    break;
                }
                defaultKey = keys[i]; 
            }
            

            if (info.LevelDictionary.TryGetValue(defaultKey, out levelInfo))
            {
                return levelInfo;
            }

            return null;
        }
    }
}
