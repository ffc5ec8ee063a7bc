/*
 * Picks acceleration boost icon indexes and detects whether any of a user's black market items is
 * a timed boost. The item overload sends speed-up boosts to
 * BlackMarketItemHelper.GetSendingTroopsBoostValues and timed boosts to the TimeSpan overload.
 * That overload uses the same duration-to-icon table as
 * BlackMarketItemHelper.GetAccelerationBoostIconId.
 */
namespace Assets.Model.Base.Common.Misc
{
    using System;
    using System.Collections.Generic;
    using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
    using Assets.Model.Base.Gameplay.Static;    
    internal class BoostsHelper
    {
        public static int GetAccelerationBoostIconId(BlackMarketItem item)
        {
            if (item.BoostData == null)
            {
                throw new Exception("BlackMarkeItem BoostData is null");
            }

            // Speed-up takes precedence over duration. With a positive coefficient the helper
            // never returns null, so IconId is read directly; shares above 0.5 throw inside the
            // helper.
            if (item.BoostData.SpeedUpCoeficient > 0)
            {
                return BlackMarketItemHelper.GetSendingTroopsBoostValues(item).IconId;
            }

            var duration = TimeSpan.FromSeconds(item.BoostData.TimeSeconds);

            return GetAccelerationBoostIconId(duration);
        }

        public static bool HasTimeBoostItems(IEnumerable<UserBlackMarketItem> items)
        {
            foreach (var boostItem in items)
            {
                // Each user item is resolved to its static definition by TypeId. Unknown types are
                // skipped rather than failing, and the first item with positive TimeSeconds ends
                // the scan. An empty sequence gives false.
                var blackMarketItem = StaticData.Current.BlackMarketData.GetType((int)boostItem.TypeId);
                if (blackMarketItem != null && blackMarketItem.BoostData != null && blackMarketItem.BoostData.TimeSeconds > 0)
                {
                    return true;
                }
            }

            return false;
        }

        public static int GetAccelerationBoostIconId(TimeSpan duration)
        {
            // Compares TimeSpan components in order: minutes, then hours, then days. So 30 minutes
            // gives 5, 8 hours gives 8 and one day gives 10. A duration matching none of the
            // listed components throws.
            if (duration.Minutes == 1)
            {
                return 0;
            }
            if (duration.Minutes == 3)
            {
                return 1;
            }
            if (duration.Minutes == 5)
            {
                return 2;
            }
            if (duration.Minutes == 10)
            {
                return 3;
            }
            if (duration.Minutes == 15)
            {
                return 4;
            }
            if (duration.Minutes == 30)
            {
                return 5;
            }
            if (duration.Hours == 1)
            {
                return 6;
            }
            if (duration.Hours == 4)
            {
                return 7;
            }
            if (duration.Hours == 8)
            {
                return 8;
            }
            if (duration.Hours == 12)
            {
                return 9;
            }
            if (duration.Days == 1)
            {
                return 10;
            }
            throw new Exception("BoostItem unknown construction acceleration boost");
        }
    }
}
