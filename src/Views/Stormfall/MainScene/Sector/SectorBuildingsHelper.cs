/*
 * Holds sector building settings in serialized fields and serves them through static lookups.
 * Awake registers the single live instance in a static field and throws if one is already
 * registered; OnDestroy clears that field. Every lookup returns null or false while no instance is
 * registered. Every lookup except the sound lookup also does so when its list is null or empty.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Sound;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Views.Stormfall.MainScene.Sector
{
    public class SectorBuildingsHelper : MonoBehaviour
    {
        [Serializable]
        public class BuildingSound
        {
            public int TypeId;
            public SoundAsset SoundAsset;
        }

        [Serializable]
        public class BuildingOffset
        {
            public int TypeId;
            public int MinLevel;
            public Vector2 DetailsOffset;
            public Vector2 StaticImageOffset;
        }

        [Serializable]
        public class BuildingCustomDepth
        {
            public int SlotId;
            public int BuildingDepth;
        }

        public SoundAsset DefaultSoundAsset;
        public List<BuildingSound> Sounds;
        public List<BuildingOffset> Offsets;
        public List<BuildingCustomDepth> CustomDepths;
        public List<int> SlotsWithDepth;
        public List<int> BuildingsTypeIdsWithFullClickArea;

        /// <summary>
        /// This is shared by all static lookups. It is set only by Awake and cleared by OnDestroy.
        /// </summary>
        private static SectorBuildingsHelper _currentHelper;

        public static SoundAsset GetBuildingAudio(int typeId)
        {
            if (_currentHelper == null)
            {
                return null;
            }
            // Takes the first entry with a matching TypeId. With no match, DefaultSoundAsset is
            // returned instead.
            var sound = _currentHelper.Sounds.FirstOrDefault(s => s.TypeId == typeId);
            return sound == null ? _currentHelper.DefaultSoundAsset : sound.SoundAsset;
        }

        public static BuildingOffset GetOffset(int typeId, int level)
        {
            if (_currentHelper == null 
                || _currentHelper.Offsets == null 
                || _currentHelper.Offsets.Count == 0)
            {
                return null;
            }
            // Find returns the first entry in list order whose MinLevel is at most level, so list
            // order decides which entry wins. For example, with entries MinLevel 5 then MinLevel 1
            // for one type, level 7 gets the first entry and level 3 gets the second. The result
            // is null when nothing matches.
            return _currentHelper.Offsets.Find(o => o.TypeId == typeId && level>=o.MinLevel);
        }

        public static BuildingCustomDepth GetCustomDepth(int slotId)
        {
            if (_currentHelper == null 
                || _currentHelper.CustomDepths == null 
                || _currentHelper.CustomDepths.Count == 0)
            {
                return null;
            }
            // Returns the first entry with that SlotId, or null.
            return _currentHelper.CustomDepths.Find(d => d.SlotId == slotId);
        }

        public static bool SlotNeedsDepth(int slotId)
        {
            if (_currentHelper == null 
                || _currentHelper.SlotsWithDepth == null 
                || _currentHelper.SlotsWithDepth.Count == 0)
            {
                return false;
            }
            // Linear membership test, so duplicate ids in the list change nothing.
            return _currentHelper.SlotsWithDepth.IndexOf(slotId) >= 0;
        }
        
        public static bool IsBuildingWithFullCkickArea(int typeId)
        {   
            if (_currentHelper == null 
                || _currentHelper.BuildingsTypeIdsWithFullClickArea == null 
                || _currentHelper.BuildingsTypeIdsWithFullClickArea.Count == 0)
            {
                return false;
            }
            return _currentHelper.BuildingsTypeIdsWithFullClickArea.IndexOf(typeId) >= 0;
        }

        protected void Awake()
        {
            if (_currentHelper != null)
            {
                // A second instance throws here while the first is still registered. A replacement
                // can register only after the old instance's OnDestroy has cleared the field.
                throw new InvalidOperationException("Cannot add multiple SectorBuildingsHelpers at once");
            }
            _currentHelper = this;
        }

        protected void OnDestroy()
        {
            // Once cleared, the static lookups fall back to null or false.
            _currentHelper = null;
        }
    }
}
