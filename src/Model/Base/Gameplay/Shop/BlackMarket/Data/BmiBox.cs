using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    /// <summary>
    /// The owned copies of one black market item: how many, and when those that run out expire.
    /// </summary>
    public class BmiBox
    {
        // The keys are this build's choice (no copy holds them).
        [Json("c")] public int Count;
        [Json("e")] public List<DateTime> ExpiryDates;

        /// <summary>
        /// Copies still usable at the given time: those with an expiry date at or before it are
        /// not counted.
        /// </summary>
        public int GetAciveCount(DateTime time)
        {
            var expired = ExpiryDates == null ? 0 : ExpiryDates.Count(date => date <= time);
            return Count - expired;
        }
    }
}
