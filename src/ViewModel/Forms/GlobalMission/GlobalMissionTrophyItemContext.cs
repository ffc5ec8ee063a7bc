/*
 * Fills one reward slot of the global mission panel from either a current bonus slot or a list of
 * virtual bonuses, spreading the reward options over FirstTrophyGroup and SecondTrophyGroup.
 * BonusTypeId tells the view which kind was set: 0 for current, 1 for virtual. Both groups report
 * clicks back here: a highlight in one unselects the other, and a selection stores that group's
 * bonus id in BonusId and raises OnSelectBonus.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Forms.GlobalMission
{
	public class GlobalMissionTrophyItemContext : SimpleContext, ISettableContext<GlobalMissionTrophyItemContext.CurrentBonusParams>, ISettableContext<GlobalMissionTrophyItemContext.VirtualBonusParams>
	{
		/// <summary>
		/// Id of the chosen reward; null when the slot offers more than one option and none has
		/// been picked yet.
		/// </summary>
		public int? BonusId { get; private set; }

		public readonly StringProperty BonusAmount = new StringProperty();
		public readonly IntProperty BonusExistanceTypeId = new IntProperty();
		public readonly IntProperty BonusTypeId = new IntProperty();

		public readonly GlobalMissionTrophyGroupContext FirstTrophyGroup = new GlobalMissionTrophyGroupContext();
		public readonly GlobalMissionTrophyGroupContext SecondTrophyGroup = new GlobalMissionTrophyGroupContext();

		public readonly TrophyItemContext Trophy = new TrophyItemContext();

		public Action OnSelectBonus;

		public void Set(CurrentBonusParams data)
		{
			if (data.BonusSlot.Bonuses == null)
				return;

			GlobalEventsHelper.GlobalMissionBonusType bonusType = GlobalEventsHelper.GetBonusType(data.BonusSlot);
			BonusExistanceTypeId.Set((int)bonusType);
			BonusTypeId.Set(0);

			SetSelectableBonus(data.BonusSlot, data.GlobalMissionState, bonusType);

			// A single-bonus slot needs no choice, so its id is taken from the first group at
			// once.
			if (bonusType == GlobalEventsHelper.GlobalMissionBonusType.TypeSingleBonus)
				BonusId = FirstTrophyGroup.BonusId;
			else
				BonusId = null;
		}

		public void Set(VirtualBonusParams data)
		{
			if (data.VirtualBonusList == null || !data.VirtualBonusList.AotAny())
				return;

			GlobalEventsHelper.GlobalMissionBonusType type = GlobalEventsHelper.GetBonusType(data.VirtualBonusList);
			BonusExistanceTypeId.Set((int)type);
			BonusTypeId.Set(1);

			// The shown amount comes from the first virtual bonus only.
			BonusAmount.Set(GlobalEventsHelper.GetBonusDiffToNearestReward(data.VirtualBonusList[0].DiffToNearestBonus, (string)data.GlobalMission.GlobalMissionBonusName));

			// Virtual bonuses are always set as InProgress, so their groups never show as
			// selected, which needs Won.
			SetVirtualSelectableBonus(data.VirtualBonusList, GlobalMissionStateId.InProgress, type);
		}

		private void SetSelectableBonus(SelectableBonusSlot bonusSlot, GlobalMissionStateId stateId, GlobalEventsHelper.GlobalMissionBonusType bonusType)
		{
			if (bonusSlot == null)
				return;

			foreach (var pair in bonusSlot.Bonuses.Select((value, i) => new { value, i }))
				SetBonusGroups(pair.value, stateId, bonusType, bonusSlot.Bonuses.AotCount() == 1, pair.i);
		}

		private void SetVirtualSelectableBonus(IList<VirtualBonus> virtualBonusList, GlobalMissionStateId stateId, GlobalEventsHelper.GlobalMissionBonusType bonusType)
		{
			foreach (var pair in virtualBonusList.Select((value, i) => new { value, i }))
				SetBonusGroups(pair.value.NearestBonus, stateId, bonusType, virtualBonusList.AotCount() == 1, pair.i);
		}

		private void SetBonusGroups(QuestBonuses bonus, GlobalMissionStateId stateId, GlobalEventsHelper.GlobalMissionBonusType bonusType, bool isSingle, int currIndex)
		{
			// Index 0 fills the first group and any later index the second. Example: one bonus in
			// a Won mission gives the first group IsSelected true; two bonuses leave both false
			// until a click.
			if (currIndex == 0)
			{
				FirstTrophyGroup.Set(bonus, isSingle, stateId, bonusType);
				FirstTrophyGroup.AddOnSelectBonusHandler(OnSelectBonusGroup);
				// Each group's highlight unselects the other, so at most one shows as selected
				// after a click.
				FirstTrophyGroup.AddOnHighlightHandler(SecondTrophyGroup.UnSelect);
			}
			else
			{
				SecondTrophyGroup.Set(bonus, false, stateId, bonusType);
				SecondTrophyGroup.AddOnSelectBonusHandler(OnSelectBonusGroup);
				SecondTrophyGroup.AddOnHighlightHandler(FirstTrophyGroup.UnSelect);
			}
		}

		/// <summary>
		/// Receives the clicked group's id and passes the change on through OnSelectBonus without
		/// an argument.
		/// </summary>
		private void OnSelectBonusGroup(int id)
		{
			BonusId = id;
			if (OnSelectBonus != null)
				OnSelectBonus();
		}

		public struct CurrentBonusParams
		{
			public SelectableBonusSlot BonusSlot;
			public GlobalMissionStateId GlobalMissionState;
		}

		public struct VirtualBonusParams
		{
			public List<VirtualBonus> VirtualBonusList;
			public Quest GlobalMission;
		}
	}
}
