/*
 * Serializable record of antigen sent by a user at a given date from one tower id to another.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Locations.Towers {
    public class AntigenTransfer {
        [JsonAttribute("u")]
        public long UserId;

        [JsonAttribute("d")]
        public DateTime Date;

        [JsonAttribute("a")]
        public double AntigenSent;

        [JsonAttribute("s")]
        public long SourceTowerId;

        [JsonAttribute("t")]
        public long TargetTowerId;
    }
}
