/*
 * Shows the capacity and bonus of one strategy troop type for a support group. Set stores the type
 * and calls Refresh, and Refresh can then run again with a new group or count. Capacity is the
 * per-unit support capacity times the unit count, and the fill ratio is the group size over that
 * capacity. The bonus comes from a helper and is capped at the group maximum.
 */
using System.Collections.Generic;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using TroopsItemHelper = Assets.ViewModel.Base.Common.Misc.TroopsItemHelper;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Forms.TroopsInfo.TroopItem
{
	public class StrategyTroopItemContext : SimpleContext
	{
		#region Context properties

		public readonly StringProperty Capacity = new StringProperty();
		public readonly LongProperty MaxCapacity = new LongProperty();
		public readonly FloatProperty SupportGroupCapacityVal = new FloatProperty();
		public readonly StringProperty Bonus = new StringProperty();
		public readonly StringProperty MaxBonus = new StringProperty();

		#endregion

		#region Members

		public SceneObjectType SceneObjectType;
		public double CurrBonus { get; private set; }

		#endregion

		#region Methods

		public void Set(UserReadContext user, SceneObjectType sceneObjectType, TroopsCount strategyCount,
			Dictionary<int, long> realSupportGroup)
		{
			SceneObjectType = sceneObjectType;
			Refresh(user, realSupportGroup, strategyCount);
		}

		public void Refresh(UserReadContext user, Dictionary<int, long> realSupportGroup, TroopsCount count)
		{
			// Refresh does nothing until Set has supplied a type.
			if(SceneObjectType == null)
				return;
			// For example, a per-unit capacity of 5 and 4 units give 20; a support group of 10
			// then fills 0.5.
			var groupCapacity = count.TotalCount.HasValue
				? SceneObjectType.TroopsInfo.SupportParameters.Capacity * count.TotalCount.Value
				: 0;
			var supportGroupCount = TroopsItemHelper.GetSupportGroupCount(realSupportGroup);
			Capacity.Set(TroopsItemHelper.GetCapacityText(supportGroupCount, groupCapacity));
			// A capacity of 0 shows a fill of 0 instead of dividing by zero.
			SupportGroupCapacityVal.Set(groupCapacity == 0 ? 0 : (float)supportGroupCount / groupCapacity);

			var groupTroopsCount = count.TotalCount.HasValue ? count.TotalCount.Value : 0;
			double groupMaxBonus = user.Troops.GetStrategyGroupMaxBonus(SceneObjectType, groupTroopsCount);
			var groupBonus = TroopsItemHelper.GetStrategyBonus(user, realSupportGroup, SceneObjectType, groupMaxBonus);
			// Caps the bonus, so a computed bonus of 12 against a maximum of 10 is stored and
			// shown as 10.
			CurrBonus = groupBonus > groupMaxBonus ? groupMaxBonus : groupBonus;
			var bonusText = Localizer.Instance.Localize("forms-troopsSending-strategyTroop-bonus");
			Bonus.Set(string.Format("{0} {1}[-]/{2}", bonusText, CurrBonus, groupMaxBonus));
		}

		#endregion
	}
}
