/*
 * Holds serialized troop losses with a loss date and an expiration date. Clone copies both dates
 * and builds a new Troops from Losses, so the copy does not share that reference.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Troops
{
    public class TroopsLosses
    {
        [JsonAttribute("d")] public DateTime LossesDate;
        [JsonAttribute("e")] public DateTime ExpirationDate;
        [JsonAttribute("l")] public Troops Losses;

        public TroopsLosses() { }
        public TroopsLosses Clone()
        {
            var copy = new TroopsLosses();
            copy.LossesDate = LossesDate;
            copy.ExpirationDate = ExpirationDate;
            copy.Losses = new Troops(Losses);
            return copy;
        }
    }
}
