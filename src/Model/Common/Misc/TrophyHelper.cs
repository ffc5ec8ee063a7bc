/*
 * Converts raw trophy values into VIP enum members and display names. Activator durations in
 * seconds and VIP point amounts are matched by position against private tables whose order equals
 * the enum order, with index 0 as the fallback. Names are built per trophy type from static object
 * data or from black market helpers.
 */
using System.Collections.Generic;
using Assets.Model.Common.Localization;
using System;
using System.Linq;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Controls;
using System.Globalization;

namespace Assets.Model.Common.Misc
{
    public static class TrophyHelper
    {
        public enum VipPointsType
        {
            Five,
            Twenty,
            Forty,
            SeventyFive,
            OneHundred,
            OneHundredFifty,
            SixHundreds
        }

        public enum VipActivatorType
        {
            HalfAnHour,
            OneHour,
            OneDay,
            Twodays,
            SevenDays,
            Thirtydays,
        }

        /// <summary>
        /// Durations in minutes, one per VipActivatorType member in the same order.
        /// GetVipActivatorType converts each one to seconds before comparing.
        /// </summary>
        private static readonly int[] VipActivatorDuration = new[]
        {
            30,
            60,
            24 * 60,
            2 * 24 * 60,
            7 * 24 * 60,
            30 * 24 * 60,
        };

        private static readonly int[] VipPoints = new[]
        {
            5,
            20,
            40,
            75,
            100,
            150,
            600
        };

        /// <summary>
        /// duration is in seconds, e.g. 3600 matches the 60-minute entry at index 1 and gives
        /// OneHour. The first match returns, and no match falls back to index 0, HalfAnHour, which
        /// an exact 1800 also gives.
        /// </summary>
        public static VipActivatorType GetVipActivatorType(int duration)
        {
            var defaultvalue = 0;

            foreach (var item in VipActivatorDuration.Select((value, index) => new { Index = index, Value = value }))
            {
                var time = (int)new TimeSpan(0, item.Value, 0).TotalSeconds;
                if (duration != time)
                {
                    continue;
                }

                return (VipActivatorType)item.Index;
            }

            return (VipActivatorType)defaultvalue;
        }

        /// <summary>
        /// The scan goes on after a match and keeps the last matching index. A value not in the
        /// table, e.g. 50, gives Five, the same as 5.
        /// </summary>
        public static VipPointsType GetVipPointsType(int points)
        {
            var defaultvalue = 0;

            foreach (var item in VipPoints.Select((value, index) => new { Index = index, Value = value }))
            {
                if (points != item.Value)
                {
                    continue;
                }

                defaultvalue = item.Index;
            }

            return (VipPointsType)defaultvalue;
        }

        /// <summary>
        /// Troops with an id gives "Name: count", while Troops without one falls out of the switch
        /// to an empty string. The count-only types use the invariant culture, e.g. 1500.5 gives
        /// "1500.5". TimeBoost with no id returns null, whereas ResourceBoost with no id looks up
        /// id 0.
        /// </summary>
        public static string SetName(TrophyItemContext.TrophyTypes type, int? id, double count)
        {
            switch (type)
            {
                case TrophyItemContext.TrophyTypes.Troops:
                {
                    if (id != null)
                    {
                        var localizedText = StaticData.GetObjectType((int)id).Name;
                        return string.Format("{0}: {1}", localizedText, count);
                    }

                    break;
                }

                case TrophyItemContext.TrophyTypes.Resources:
                case TrophyItemContext.TrophyTypes.Experience:
                case TrophyItemContext.TrophyTypes.SkillPoints:
                case TrophyItemContext.TrophyTypes.VipPoints:
                    return count.ToString(CultureInfo.InvariantCulture);

                case TrophyItemContext.TrophyTypes.TimeBoost:
                {
                    if (id == null)
                    {
                        return null;
                    }

                    var item = StaticData.Current.BlackMarketData.GetType((int)id);
                    return BlackMarketItemHelper.GetConstructionTimeAcceleration(item);
                }

                case TrophyItemContext.TrophyTypes.ResourceBoost:
                {
                        var item = StaticData.Current.BlackMarketData.GetType(id.GetValueOrDefault());
                        return BlackMarketItemHelper.GetResourceBoostTitle(item);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns 0 when the id has no static type or the type has no troop info, and otherwise
        /// returns the kind id as an int.
        /// </summary>
        public static int GetTroopKingId(int id)
        {
            var sot = StaticData.GetObjectType(id);
            if (sot == null || sot.TroopsInfo == null)
            {
                return 0;
            }

            return (int)sot.TroopsInfo.KindId;
        }
    }
}
