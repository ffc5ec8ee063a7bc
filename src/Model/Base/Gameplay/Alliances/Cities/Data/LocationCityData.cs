/*
 * Gives the serialized shape of a location's alliance city data. One record holds the city's level
 * and its timing fields, and a nested record holds its technologies and the history of effective
 * technology levels. Both are plain fields mapped to one-letter JSON keys.
 */
using System;
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Alliances.Cities.Data
{
    /// <summary>
    /// The alliance city part of a location's game data: its level, timings and technologies.
    /// </summary>
    public class LocationCityData
    {
        /// <summary>
        /// Nullable, so a city with no alliance id in the data keeps null.
        /// </summary>
        [JsonAttribute("a")] public long? AllianceId;
        [JsonAttribute("c")] public DateTime TimeCreated;
        [JsonAttribute("l")] public int Level;
        [JsonAttribute("h")] public int HighestLevel;
        /// <summary>
        /// These times are nullable, so one the data omits stays null rather than defaulting to the
        /// minimum date.
        /// </summary>
        [JsonAttribute("d")] public DateTime? LastDowngradeTime;
        [JsonAttribute("p")] public DateTime? LastTeleportationTime;
        [JsonAttribute("s")] public DateTime? UpgradeStartTime;
        [JsonAttribute("f")] public DateTime? UpgradeFinishTime;
        [JsonAttribute("t")] public CityTechnologyData TechnologyData;
        [JsonAttribute("u")] public Dictionary<int, AllianceResources> UpgradeResources;
    }

    public class CityTechnologyData
    {
        [JsonAttribute("t")] public List<AllianceCityTechnology> Technologies;
        [JsonAttribute("h")] public List<EffectiveTechnologyLevelHistoryItem> EffectiveTechnologyLevelsHistory;
    }
}
