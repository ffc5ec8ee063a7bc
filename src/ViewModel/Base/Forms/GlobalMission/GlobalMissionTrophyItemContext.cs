/*
 * Builds one reward slot of the global mission screen from either a current bonus slot or a list
 * of virtual bonuses, each through its own Set overload. Bonuses are spread over two trophy groups
 * by index, and the groups are wired so that picking one unselects the other. A pick stores the
 * group's BonusId here before raising OnSelectBonus.
 */
namespace Assets.ViewModel.Base.Forms.GlobalMission
{
	using System.Collections.Generic;
	using System.Linq;

	using Assets.Model.Base.Common.Misc;
	using Assets.Model.Base.Gameplay.Quests.Completions;
	using Assets.Model.Base.Gameplay.Quests.Data;
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Base.Common.Contextes.Core;

	public class GlobalMissionTrophyItemContext : SimpleContext,
		ISettableContext<GlobalMissionTrophyItemContext.CurrentBonusParams>,
		ISettableContext<GlobalMissionTrophyItemContext.VirtualBonusParams>
	{
		/// <summary>
		/// Raised with no arguments after a group is picked; listeners read BonusId to get the
		/// choice.
		/// </summary>
		public System.Action OnSelectBonus;

		public readonly StringProperty BonusAmount = new StringProperty();

		public readonly IntProperty BonusExistanceTypeId = new IntProperty();
		public readonly IntProperty BonusTypeId = new IntProperty();

		public readonly GlobalMissionTrophyGroupContext FirstTrophyGroup = new GlobalMissionTrophyGroupContext();
		public readonly GlobalMissionTrophyGroupContext SecondTrophyGroup = new GlobalMissionTrophyGroupContext();

		/// <summary>
		/// Null unless a group was picked or a current slot of the First bonus type was set.
		/// </summary>
		public int? BonusId { get; private set; }

		public class VirtualBonusParams
		{
			public List<VirtualBonus> VirtualBonusList;
			public Quest GlobalMission;
		}

		public class CurrentBonusParams
		{
			public SelectableBonusSlot BonusSlot;
			public GlobalMissionStateId GlobalMissionState;
		}

		public void Set(CurrentBonusParams data)
		{
			if (data.BonusSlot.Bonuses == null)
			{
				return;
			}

			var bonusType = GlobalEventsHelper.GetBonusType(data.BonusSlot);

			BonusExistanceTypeId.Set((int)bonusType);
			// BonusTypeId tells the two sources apart: 0 for a current slot and 1 for virtual
			// bonuses.
			BonusTypeId.Set(0);
			SetSelectableBonus(data.BonusSlot, data.GlobalMissionState, bonusType);

			// Runs after the groups are set, so FirstTrophyGroup.BonusId already holds the first
			// bonus's id.
			BonusId = (bonusType == GlobalEventsHelper.GlobalMissionBonusType.First) ? FirstTrophyGroup.BonusId : (int?) null;
		}

		public void Set(VirtualBonusParams data)
		{
			if (data.VirtualBonusList == null || data.VirtualBonusList.Count == 0)
			{
				return;
			}

			var bonusType = GlobalEventsHelper.GetBonusType(data.VirtualBonusList);

			BonusExistanceTypeId.Set((int) bonusType);
			BonusTypeId.Set(1);

			// The amount text uses only the first virtual bonus's distance to its nearest reward,
			// together with the quest's bonus name.
			BonusAmount.Set(GlobalEventsHelper.GetBonusDiffToNearestReward(data.VirtualBonusList[0].DiffToNearestBonus, (string)data.GlobalMission.GlobalMissionBonusName));

			// The state is fixed at InProgress, so virtual groups are not shown as selected,
			// because a group needs the Won state for that.
			SetVirtualSelectableBonus(data.VirtualBonusList, GlobalMissionStateId.InProgress, bonusType);
		}

		private void SetSelectableBonus(
			SelectableBonusSlot bonusSlot, GlobalMissionStateId stateId, GlobalEventsHelper.GlobalMissionBonusType bonusType)
		{
			if (bonusSlot == null)
			{
				return;
			}

			foreach (var bonusWithIndex in bonusSlot.Bonuses.Select((value, i) => new {value, i}))
			{
				// isSingle is true only when the slot holds exactly one bonus; that bonus is then
				// passed to its group as preselected.
				SetBonusGroups(bonusWithIndex.value, stateId,
					bonusType, bonusSlot.Bonuses.Count == 1, bonusWithIndex.i);
			}
		}

		private void SetVirtualSelectableBonus(
			IList<VirtualBonus> virtualBonusList, GlobalMissionStateId stateId, GlobalEventsHelper.GlobalMissionBonusType bonusType)
		{
			foreach (var bonusWithIndex in virtualBonusList.Select((value, i) => new { value, i }))
			{
				SetBonusGroups(bonusWithIndex.value.NearestBonus, stateId,
					bonusType, virtualBonusList.Count == 1, bonusWithIndex.i);
			}
		}

		private void SetBonusGroups(
			QuestBonuses bonus, GlobalMissionStateId stateId, GlobalEventsHelper.GlobalMissionBonusType bonusType,
			bool isSingle, int currIndex)
		{
			// Index 0 fills FirstTrophyGroup and any other index fills SecondTrophyGroup. With
			// three bonuses, indices 1 and 2 both go to the second group, and the last one set is
			// what stays. Each group's highlight handler unselects the other group.
			if (currIndex == 0)
			{
				FirstTrophyGroup.Set(bonus, isSingle, stateId, bonusType);
				FirstTrophyGroup.AddOnSelectBonusHandler(OnSelectBonusGroup)
					.AddOnHighlightHandler(SecondTrophyGroup.UnSelect);
			}
			else
			{
				SecondTrophyGroup.Set(bonus, false, stateId, bonusType);
				SecondTrophyGroup.AddOnSelectBonusHandler(OnSelectBonusGroup)
					.AddOnHighlightHandler(FirstTrophyGroup.UnSelect);
			}
		}

		private void OnSelectBonusGroup(int id)
		{
			// Overwrites the id that Set took from the slot.
			BonusId = id;
			if (OnSelectBonus != null)
			{
				OnSelectBonus();
			}
		}
	}
}
