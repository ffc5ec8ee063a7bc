/*
 * Maps trophy reward values to enum members and display text. VIP activator durations and VIP
 * point amounts sit in arrays whose positions match the enum members. SetName builds a reward
 * label by reward type, using StaticData and BlackMarketItemHelper. Rating types map to
 * localization keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.Model.Base.Common.Misc
{
    public static class TrophyHelper
    {
        public enum VipActivatorType
        {
            HalfAnHour,
            OneHour,
            OneDay,
            Twodays,
            SevenDays,
            Thirtydays,
        }

        public enum VipPointsType
        {
            Five,
            Twenty,
            Forty,
            SeventyFive,
            OneHundred,
            OneHundredFifty,
            SixHundreds,
        }

        /// <summary>
        /// Minutes per VipActivatorType, by position; order and length must follow the enum.
        /// </summary>
        private static readonly int[] VipActivatorDuration =
        {
            30, 60, 1440, 2880, 10080, 43200       
        };

        /// <summary>
        /// Points per VipPointsType, by position, under the same ordering rule.
        /// </summary>
        private static readonly int[] VipPoints =
        {
            5, 20, 40, 75, 100, 150, 600
        };

        private static readonly Dictionary<long, string> RaitingDescriptions = new Dictionary<long, string>
        {
            { 0L, "trophyItems-description-ratingPointsAttacker" },
            { 1L, "trophyItems-description-ratingPointsDefender" },
            { 3L, "trophyItems-description-ratingPointsRaids" },
            { 2L, "trophyItems-description-ratingPointsRobber" },
        };

        /// <summary>
        /// duration is in seconds: each minute entry is converted through TimeSpan and compared
        /// exactly, so 3600 gives OneHour and 86400 gives OneDay. Any other value falls back to
        /// index 0, HalfAnHour.
        /// </summary>
        public static VipActivatorType GetVipActivatorType(int duration)
        {

            var result = 0;
            foreach (var pair in VipActivatorDuration.Select((value, index) => new {Index = index, Value = value}))
            {
                var durationSeconds = (int)new TimeSpan(0, pair.Value, 0).TotalSeconds;
                if (duration == durationSeconds)
                {
                    return (VipActivatorType)pair.Index;
                }
            }

            return (VipActivatorType)result;
        }
        
        /// <summary>
        /// Matches the exact amount, so 75 gives SeventyFive; any other amount gives Five, the
        /// member at index 0.
        /// </summary>
        public static VipPointsType GetVipPointsType(int points)
        {
            var result = 0;
            foreach (var pair in VipPoints.Select((value, index) => new {Index = index, Value = value}))
            {
                if (points == pair.Value)
                {
                    result = pair.Index;
                }
            }

            return (VipPointsType)result;
        }

        /// <summary>
        /// Troops with an id gives "name: count", and with no id it falls through to string.Empty.
        /// TimeBoost with no id returns null, while ResourceBoost looks up id 0. The plain count
        /// types use the invariant culture, so 1500.5 always prints as 1500.5.
        /// </summary>
        public static string SetName(Types type, int? id, double count)
        {
            switch (type)
            {
                case Types.Troops:
                    if (id != null)
                    {
                        var name = StaticData.GetObjectType((int) id).Name;
                        return string.Format("{0}: {1}", name, count);
                    }
                    break;

                case Types.Resources:
                case Types.Experience:
                case Types.SkillPoints:
                case Types.VipPoints:
                    return count.ToString(CultureInfo.InvariantCulture);

                case Types.TimeBoost:
                    if (id == null) return null;
                    var blackMarketItem = StaticData.Current.BlackMarketData.GetType((int)id);
                    return BlackMarketItemHelper.GetConstructionTimeAcceleration(blackMarketItem);

                case Types.ResourceBoost:
                    var blackMarketItemResource = StaticData.Current.BlackMarketData.GetType(id.GetValueOrDefault());
                    return BlackMarketItemHelper.GetResourceBoostTitle(blackMarketItemResource);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns KindId as an int, or 0 when the id resolves to no type or to a type without
        /// TroopsInfo.
        /// </summary>
        public static int GetTroopKingId(int id)
        {
            var staticData = StaticData.GetObjectType(id);
            if (staticData == null || staticData.TroopsInfo == null)
                return 0;
            return (int) staticData.TroopsInfo.KindId;
        }

        /// <summary>
        /// A rating type with no entry in RaitingDescriptions gives string.Empty.
        /// </summary>
        public static string GetPopupDescription(RatingTypes type)
        {
            string key;
            if (RaitingDescriptions.TryGetValue((long)type, out key))
            {
                return Localizer.Instance.Localize(key);
            }
            return string.Empty;
        }
    }
}
