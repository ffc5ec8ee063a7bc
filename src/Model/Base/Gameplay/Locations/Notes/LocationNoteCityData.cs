/*
 * Serializable city details kept in a location note: owner alliance id, creation and optional
 * last-downgrade times, level and a technology influence value.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Locations.Notes {
    public class LocationNoteCityData {
        [JsonAttribute("i")]
        public long? AllianceId;

        [JsonAttribute("c")]
        public DateTime TimeCreated;

        [JsonAttribute("d")]
        public DateTime? LastDowngradeTime;

        [JsonAttribute("l")]
        public int Level;

        [JsonAttribute("t")]
        public double InfluenceByTechnologies;
    }
}
