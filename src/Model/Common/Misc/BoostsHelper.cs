/*
 * Chooses icons for construction acceleration boosts and tells whether a user owns any timed
 * boost. The item overload reads BoostData.TimeSeconds and hands a TimeSpan to the duration
 * overload, which holds the single table of durations to icons.
 */
using System;
using System.Collections.Generic;

using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;

namespace Assets.Model.Common.Misc
{
    class BoostsHelper
    {
        public static int GetAccelerationBoostIconId(BlackMarketItem item)
        {
            if (item.BoostData == null)
            {
                throw new Exception("BlackMarkeItem BoostData is null");
            }
            var timeSpan = TimeSpan.FromSeconds(item.BoostData.TimeSeconds);
            return GetAccelerationBoostIconId(timeSpan);
        }

        /// <summary>
        /// Returns true at the first item whose Id is one of the eleven timed-boost ids. An empty
        /// sequence gives false, and a null one throws.
        /// </summary>
        public static bool HasTimeBoostItems(IEnumerable<UserBlackMarketItem> items)
        {
            foreach (var item in items)
            {
                switch (item.Id)
                {
                    case BlackMarketItemId.Boost1Minute:
                    case BlackMarketItemId.Boost3Minutes:
                    case BlackMarketItemId.Boost5Minutes:
                    case BlackMarketItemId.Boost10Minutes:
                    case BlackMarketItemId.Boost15Minutes:
                    case BlackMarketItemId.Boost30Minutes:
                    case BlackMarketItemId.Boost1Hour:
                    case BlackMarketItemId.Boost4Hours:
                    case BlackMarketItemId.Boost8Hours:
                    case BlackMarketItemId.Boost12Hours:
                    case BlackMarketItemId.Boost1Day:
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches on a single component, not total length. 90 minutes has Minutes 30 and gives 5.
        /// Two days has Days 2, so it throws.
        /// </summary>
        public static int GetAccelerationBoostIconId(TimeSpan duration)
        {
            if (duration.Minutes == 1) return 0;
            if (duration.Minutes == 3) return 1;
            if (duration.Minutes == 5) return 2;
            if (duration.Minutes == 10) return 3;
            if (duration.Minutes == 15) return 4;
            if (duration.Minutes == 30) return 5;
            if (duration.Hours == 1) return 6;
            if (duration.Hours == 4) return 7;
            if (duration.Hours == 8) return 8;
            if (duration.Hours == 12) return 9;
            if (duration.Days == 1) return 10;
            
            throw new Exception("BoostItem unknown construction acceleration boost");
        }
    }
}
