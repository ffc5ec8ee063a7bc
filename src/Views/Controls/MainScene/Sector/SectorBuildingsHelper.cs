/*
 * Exposes per-sector lookup tables through static methods backed by the single registered
 * instance: sounds by building type, details offsets by type and level, custom depths by slot,
 * slots that need depth, and types with full click areas. Awake registers the instance and throws
 * if another is already registered; OnDestroy clears it. Every lookup returns null or false when
 * no instance is registered or its list is null or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Views.Controls.MainScene.Sector
{
    public class SectorBuildingsHelper : MonoBehaviour
    {
        [Serializable]
        public class BuildingSound
        {
            public int TypeId;
            public AudioClip Sound;
        }

        [Serializable]
        public class BuildingOffset
        {
            public int TypeId;
            public int MinLevel;
            public Vector2 DetailsOffset;
        }

        [Serializable]
        public class BuildingCustomDepth
        {
            public int SlotId;
            public int BuildingDepth;
        }

        public List<BuildingSound> Sounds;
        public List<BuildingOffset> Offsets;
        public List<BuildingCustomDepth> CustomDepths;
        public List<int> SlotsWithDepth;
        public List<int> BuildingsTypeIdsWithFullClickArea;

        /// <summary>
        /// The single registered instance; it is null between a destruction and the next Awake.
        /// </summary>
        private static SectorBuildingsHelper _currentHelper;

        public static AudioClip GetBuildingAudio(int typeId)
        {
            if (_currentHelper == null || _currentHelper.Sounds == null)
                return null;

            // The first entry with a matching type wins; an unknown type gives null.
            var pair = _currentHelper.Sounds.FirstOrDefault(s => s.TypeId == typeId);
            return pair != null ? pair.Sound : null;
        }

        public static BuildingOffset GetOffset(int typeId, int level)
        {
            if (_currentHelper == null || _currentHelper.Offsets == null || _currentHelper.Offsets.Count == 0)
                return null;

            // List.Find returns the first entry, in list order, whose type matches and whose
            // MinLevel is at most level. With entries (type 5, MinLevel 1) then (type 5, MinLevel
            // 3), level 4 returns the MinLevel 1 entry, so a higher-level entry takes effect only
            // when it is listed before the lower ones.
            return _currentHelper.Offsets.Find(o => o.TypeId == typeId && level >= o.MinLevel);
        }

        public static BuildingCustomDepth GetCustomDepth(int slotId)
        {
            if (_currentHelper == null || _currentHelper.CustomDepths == null || _currentHelper.CustomDepths.Count == 0)
                return null;

            return _currentHelper.CustomDepths.Find(d => d.SlotId == slotId);
        }

        public static bool SlotNeedsDepth(int slotId)
        {
            if(_currentHelper == null || _currentHelper.SlotsWithDepth == null || _currentHelper.SlotsWithDepth.Count == 0)
                return false;

            // Plain membership test; duplicate ids in the list make no difference.
            return _currentHelper.SlotsWithDepth.IndexOf(slotId) >= 0;
        }

        public static bool IsBuildingWithFullCkickArea(int typeId)
        {
            if (_currentHelper == null || _currentHelper.BuildingsTypeIdsWithFullClickArea == null || _currentHelper.BuildingsTypeIdsWithFullClickArea.Count == 0)
                return false;

            return _currentHelper.BuildingsTypeIdsWithFullClickArea.IndexOf(typeId) >= 0;
        }

        protected void Awake()
        {
            // A second helper arriving while one is registered throws rather than replacing it.
            if(_currentHelper != null)
                throw new InvalidOperationException("Cannot add multiple SectorBuildingsHelpers at once");

            _currentHelper = this;
        }

        protected void OnDestroy()
        {
            _currentHelper = null;
        }
    }
}
