/*
 * Describes a location as the server sends it: an id plus a game data block. The block holds
 * position, name, occupant, timing and optional parts for mine, tower, world, stats, alliance city
 * and effects. The kind of location follows from which optional part is set, and the Is properties
 * test for those parts while tolerating a missing game data block.
 */
using Assets.Model.Gameplay.Locations.Mines;
using Assets.Model.Gameplay.Locations.Towers;
using Assets.Model.Gameplay.Locations.World;
using Assets.Model.Gameplay.Map;
using Assets.Serialization;
using System;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Base.Gameplay.Effects;
using MapPos = Assets.Model.Base.Gameplay.Map.MapPos;

namespace Assets.Model.Gameplay.Locations
{
    public class Location : IUpdatable<Location>
    {
        [Json("i")]
        public long Id { get; set; }

        [Json("g")]
        public LocationGameData GameData { get; set; }

        public void Update(UserEditContext user, Location other)
        {
            // Replaces the whole game data reference and leaves the id untouched, so callers match
            // ids before calling this.
            GameData = other.GameData;
        }

        public int CalcHash()
        {
            return 0;
        }

        public bool IsMine
        {
            get { return GameData != null && GameData.MineData != null; }
        }

        public bool IsDinamicMine
        {
            // A dynamic mine is a mine whose mine data also carries DynamicMineData.
            get { return GameData != null && GameData.MineData != null && GameData.MineData.DynamicMineData != null; }
        }

        public bool IsAllianceCity
        {
            get { return GameData != null && GameData.AllianceCityData != null; }
        }
    }

    public class LocationGameData
    {
        [Json("f")]
        public bool Finalized;
        
        [Json("r")]
        public long Revision;

        /// <summary>
        /// Server time the data was computed at; GetMinedResources measures elapsed hours up to
        /// this value instead of the live clock.
        /// </summary>
        [Json("t")]
        public DateTime NormalizationTime;

        [Json("m")]
        public MapPos MapPos;
        
        [Json("n")]
        public string Name;
        
        [Json("o")]
        public long? OccupantUserId;
        
        [Json("c")]
        public long? OccupantAllianceId;
        
        /// <summary>
        /// Mine calculations use this as the start of collection when no collection has happened
        /// yet.
        /// </summary>
        [Json("d")]
        public DateTime? OccupationStartTime;

        [Json("md")]
        public LocationMineData MineData;    // set if location is Mine

        [Json("td")]
        public LocationTowerData TowerData;  // set if location is Tower

        [Json("wd")]
        public LocationWorldData WorldData;

        [Json("sd")]
        public LocationStatsData StatsData;

        [Json("cd")]
        public LocationCityData AllianceCityData;    // set if location is an alliance city

        [Json("ef")]
        public EffectData EffectData;
    }

}
