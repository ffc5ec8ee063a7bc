/*
 * Builds display strings for troop counts and for support-group capacity. It also totals a support
 * group and returns a strategy troop's bonus.
 */
using System.Collections.Generic;
using System.Linq;

using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Controls;
using Assets.Model.Common.Localization;
using System.Globalization;

namespace Assets.Model.Common.Misc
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

        public static string GetCountString(TroopsCount count)
        {
            // Shows loose count over total. Both null gives "???", a missing loose count shows as
            // 0 and a missing total as "??", e.g. loose 3 of 10 gives "3/10" and loose null of 10
            // gives "0/10".
            long? strength =
                count.TotalCount == null && count.LooseCount == null
                    ? null
                    : count.LooseCount == null ? (long?)0 : count.LooseCount.Value;

            return strength != null
                ? (strength + "/" + (count.TotalCount == null ? "??" : count.TotalCount.Value.ToString(CultureInfo.InvariantCulture)))
                : "???";
        }

        public static string GetCapacityText(long currSupportTroopsCount, long maxCapacity)
        {
            var formatStr = Localizer.Instance.Localize("forms-troopsSending-strategyTroop-group");
            return string.Format("[FFF6D4]{0} {1}[-]/{2}", formatStr, currSupportTroopsCount, maxCapacity);
        }

        public static long GetSupportGroupCount(Dictionary<int, long> realSupportGroup)
        {
            // The seed is an int and each step is cast back to int, so in an unchecked context a
            // total above int.MaxValue wraps before it widens to long.
            return realSupportGroup.Aggregate(0, (current, troop) => (int)(current + troop.Value));
        }

        public static double GetStrategyBonus(
            UserReadContext user,
            Dictionary<int, long> realSupportGroup,
            SceneObjectType sot,
            double maxBonus)
        {
            // A max bonus of zero returns 0 without asking the user's troops for the current
            // bonus.
            return System.Math.Abs(maxBonus) < double.Epsilon ? 0 : user.Troops.GetCurrBonus(sot, realSupportGroup);
        }
    }
}
