/*
 * Turns troop counts into short display strings and sorts a troop type id into a category. It also
 * sums a support group and gets a strategy bonus. A TroopsCount carries a nullable TotalCount and
 * a nullable LooseCount, and each unknown part is shown as question marks rather than a number.
 */
using System.Linq;
using System;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using System.Globalization;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;

namespace Assets.ViewModel.Base.Common.Misc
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

        public static string GetCapacityText(long currSupportTroopsCount, long maxCapacity)
        {
            var formatStr = Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-troopsSending-strategyTroop-group");
            // The colour tag wraps the label and the current count, and the maximum stays outside
            // it; for example, label "Group", 3 and 10 give "[FFF6D4]Group 3[-]/10".
            return string.Format("[FFF6D4]{0} {1}[-]/{2}", formatStr, currSupportTroopsCount, maxCapacity);
        }

        public static string GetCountString(TroopsCount count)
        {
            if (count.TotalCount == null && count.LooseCount == null)
            {
                return "???";
            }            

			if (count.TotalCount != null && count.LooseCount == null)
			{
				return count.TotalCount.Value.ToString (CultureInfo.InvariantCulture);
			}

			// Reached only when LooseCount is known; an unknown total shows as "??", so loose 5
			// with total 20 gives "5/20", and loose 5 with no total gives "5/??".
			return string.Format("{0}/{1}",
				FormatHelper.FormatNumber(count.LooseCount.Value),
				count.TotalCount == null? "??" : FormatHelper.FormatNumber(count.TotalCount.Value));
        }

		public static TroopCategory GetTroopType(long typeId)
		{
			// The checks run as strategy, then mutant, then red, and the first match wins; an id
			// that passes more than one check gets the earlier category.
			var	kind = (TroopsTypeId)typeId;
			if (kind.IsStrategyUnit ())
			{
				return TroopCategory.Strategy;	
			}
			if (kind.IsMutant ())
			{
				return TroopCategory.Mutant;
			}
			if (kind.IsRed()) 
			{
				return TroopCategory.Red;
			}
			return TroopCategory.Regular;
		}

        public static string GetAliveCountString(TroopsCount count)
        {
			if (count.TotalCount == null && count.LooseCount == null)
			{
				return "???";
			}

			if (count.TotalCount == null)
			{
				return "??/??";
			}

			if (count.LooseCount == null)
			{
				return count.TotalCount.Value.ToString (CultureInfo.InvariantCulture);
			}

			// The alive count is total minus loose; for example, total 20 and loose 5 give
			// "15/20".
			return string.Format("{0}/{1}",
				FormatHelper.FormatNumber(count.TotalCount.Value - count.LooseCount.Value),
				FormatHelper.FormatNumber(count.TotalCount.Value));
        }

		public static long GetSupportGroupCount(System.Collections.Generic.Dictionary<int, long> realSupportGroup)
		{
			// The running sum is an int, cast back to int at every step, and only widened to long
			// on return.
			return realSupportGroup.Aggregate(0, (current, troop) => (int)(current + troop.Value));
		}

		public static double GetStrategyBonus(UserReadContext user, System.Collections.Generic.Dictionary<int, long> realSupportGroup, SceneObjectType sot, double maxBonus)
		{
			// A maximum bonus of zero (within double.Epsilon) gives 0 without asking user.Troops
			// for the current bonus.
			return Math.Abs(maxBonus) < double.Epsilon ? 0 : user.Troops.GetStrategyCurrentBonus(sot, realSupportGroup);
		}
    }
}
