/*
 * Serializable tower details for a location note: a level and an optional consumption start time.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Locations.Notes {
    public class LocationNoteTowerData {
        [JsonAttribute("l")]
        public int Level;

        [JsonAttribute("c")]
        public DateTime? ConsumptionStartTime;
    }
}
