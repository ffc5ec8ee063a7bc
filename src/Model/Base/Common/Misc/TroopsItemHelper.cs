/*
 * Formats troop list items and computes their totals. It builds the count and support-capacity
 * strings, sums the support group and gets the strategy bonus from the user's troops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Controls;

namespace Assets.Model.Base.Common.Misc
{
    public static class TroopsItemHelper
    {
        public enum TroopType
        {
            Empty,
            Regular,
            Strategy,
            SupportGroup
        }

        /// <summary>
        /// Unknown total and losses give "???". A known total with unknown losses gives the total
        /// alone in invariant culture. Otherwise the text is losses/total, with both numbers passed
        /// through FormatNumber with 10000 and "??" in place of an unknown total.
        /// </summary>
        public static string GetCountString(TroopsCount count)
        {
            if (count.TotalCount == null && count.LooseCount == null)
            {
                return "???";
            }
            if (count.TotalCount != null && count.LooseCount == null)
            {
                return count.TotalCount.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            return string.Format("{0}/{1}", NumbersFormatHelper.FormatNumber(count.LooseCount.Value,10000), count.TotalCount == null ? "??" : NumbersFormatHelper.FormatNumber(count.TotalCount.Value,10000));
        }
        
        /// <summary>
        /// The localized group word and the current count are wrapped together in the color markup,
        /// followed by the uncolored maximum.
        /// </summary>
        public static string GetCapacityText(long currSupportTroopsCount, long maxCapacity)
        {
            var supportGroupWordInTroopsTab = Localizer.Instance.Localize("forms-troopsSending-strategyTroop-group");

            return string.Format("[FFF6D4]{0} {1}[-]/{2}", supportGroupWordInTroopsTab, currSupportTroopsCount, maxCapacity);
        }

        /// <summary>
        /// Sums the counts of all entries. The seed and the running total are int, so each step is
        /// cast back to int before the long return.
        /// </summary>
        public static long GetSupportGroupCount(Dictionary<int, long> realSupportGroup)
        {
            return realSupportGroup.Aggregate(0, (current, troop) => (int) (current + troop.Value));
        }

        /// <summary>
        /// A maxBonus within double.Epsilon of zero returns 0 at once, without asking user.Troops
        /// for the current bonus.
        /// </summary>
        public static double GetStrategyBonus(UserReadContext user, Dictionary<int, long> realSupportGroup, SceneObjectType sot, double maxBonus)
        {
            return Math.Abs(maxBonus) < double.Epsilon ? 0 : user.Troops.GetStrategyCurrentBonus(sot, realSupportGroup);
        }
    }
}
