/*
 * Serializable record of one antigen spend by a user at a given date.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Locations.Towers {
    public class AntigenMutation {
        [JsonAttribute("u")]
        public long UserId;

        [JsonAttribute("d")]
        public DateTime Date;

        [JsonAttribute("a")]
        public double AntigenSpent;
    }
}
