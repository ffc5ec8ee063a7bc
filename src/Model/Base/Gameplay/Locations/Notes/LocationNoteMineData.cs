/*
 * Serializable mine details held in a location note. The dynamic-mine fields FreeFrom and
 * Resources are optional. IsDynamic is skipped in serialization and is true exactly when Resources
 * has a value, so receiving a Resources value makes the mine dynamic.
 */
using System;
using Assets.Model.Base.Gameplay.Common;
using Assets.Serialization;
using Assets.Model.Gameplay.Common;

namespace Assets.Model.Base.Gameplay.Locations.Notes {
    public class LocationNoteMineData {
        [JsonAttribute("t")]
        public int TypeId;

        [JsonAttribute("e")]
        public ResourceTypeId? ResourceTypeId;

        [JsonAttribute("r")]
        public double ResourceTotal;

        [JsonAttribute("m")]
        public long? MaxArtifactIssueCost;

        [JsonAttribute("f")]
        public DateTime TimeFound;

        /// <summary>
        /// Given in days; the note manager converts it to hours for the stop time and the per-hour
        /// rate.
        /// </summary>
        [JsonAttribute("l")]
        public double TimeToLiveDays;

        [JsonAttribute("c")]
        public DateTime? DateFinalized;

        [JsonAttribute("b")]
        public double CollectedResourceLimit;

        [JsonAttribute("d")]
        public double CollectionTimeDelayHours;

        [JsonAttribute("n")]
        public int? AttackersMinimalLevel;

        [JsonAttribute("x")]
        public int? AttackersMaximalLevel;

        //For Dynamic mines

        [JsonAttribute("df")]
        public DateTime? FreeFrom;

        [JsonAttribute("dr")]
        public double? Resources;

        [JsonSkip]
        public bool IsDynamic => Resources.HasValue;
    }
}
