/*
 * Represents one selectable group of mission rewards, holding the trophy items of a QuestBonuses
 * entry and its selection state. A parent wires OnHighlight and OnSelectBonus through the chaining
 * Add methods. A click on a selectable group selects it, raises OnHighlight and then reports
 * BonusId through OnSelectBonus.
 */
using System;

using Assets.Model.Common.Misc;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.Questinfo;

namespace Assets.ViewModel.Forms.GlobalMission
{
	public class GlobalMissionTrophyGroupContext : SimpleContext
	{
		public int BonusId { get; private set; }

		public event Action<int> OnSelectBonus;
		public event Action OnHighlight;

		public readonly Collection<TrophyItemContext> TrophyList = new Collection<TrophyItemContext>();
		public readonly BoolProperty GroupFrameVisibility = new BoolProperty();
		public readonly BoolProperty IsSelected = new BoolProperty();
		public readonly BoolProperty IsSelectable = new BoolProperty();
		public readonly IntProperty TroopsGroupKindId = new IntProperty();

		private bool _isSelectable;

		public void Set(QuestBonuses bonuses, bool isSelected, GlobalMissionStateId stateId, GlobalEventsHelper.GlobalMissionBonusType bonusType)
		{
			if (bonuses == null)
				return;

			BonusId = bonuses.BonusesId;
			// Whether the player may pick this group depends only on the mission state and bonus
			// type, as decided by the helper.
			_isSelectable = GlobalEventsHelper.CheckIfBonusCanBeSelected(stateId, bonusType);

			var list = QuestRewardHelper.CreateTrophyItemContextList(
				bonuses,
				false,
				false,
				false,
				QuestRewardHelper.RewardDisplayMode.Normal);

			TrophyList.Set(list);

			// A group shows as selected only in the Won state; isSelected alone is not enough.
			IsSelected.Set(isSelected && stateId == GlobalMissionStateId.Won);
			IsSelectable.Set(_isSelectable);

			int? kindId = GlobalEventsHelper.GetTroopsGroupKindId(list);

			// Without a troops kind the previous TroopsGroupKindId stays, and the frame below is
			// hidden.
			if (kindId != null)
				TroopsGroupKindId.Set(kindId.Value);

			GroupFrameVisibility.Set(kindId != null && GlobalEventsHelper.GetTroopsGroupFrameVisibility(list));
		}

		public GlobalMissionTrophyGroupContext AddOnSelectBonusHandler(Action<int> handler)
		{
			// Each call adds the handler again; nothing here removes it.
			OnSelectBonus += handler;
			return this;
		}

		public GlobalMissionTrophyGroupContext AddOnHighlightHandler(Action handler)
		{
			OnHighlight += handler;
			return this;
		}

		public void UnSelect()
		{
			IsSelected.Set(false);
		}

		public void OnClick()
		{
			// Non-selectable groups ignore clicks, so neither event fires.
			if (!_isSelectable)
				return;

			IsSelected.Set(true);

			// OnHighlight runs before OnSelectBonus, so the sibling group is unselected before the
			// parent hears of the new choice.
			if (OnHighlight != null)
				OnHighlight();

			if (OnSelectBonus != null)
				OnSelectBonus(BonusId);
		}
	}
}
