/*
 * Holds one group of reward trophies that the player may pick as a bonus. Set fills it from a
 * QuestBonuses entry and the mission state. OnClick marks the group selected and raises
 * OnHighlight before OnSelectBonus; the owning item uses these to unselect the other group and
 * record the chosen BonusId.
 */
namespace Assets.ViewModel.Base.Forms.GlobalMission
{
	using Assets.Dependencies.Utility;
	using Assets.Model.Base.Common.Misc;
	using Assets.Model.Base.Gameplay.Quests.Completions;
	using Assets.Model.Base.Gameplay.Quests.Data;
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Base.Controls;
	using Assets.ViewModel.Base.Forms.Questinfo;

	public class GlobalMissionTrophyGroupContext : SimpleContext
	{
		public event System.Action<int> OnSelectBonus;
		public event System.Action OnHighlight;

		public readonly Collection<TrophyItemContext> TrophyList = new Collection<TrophyItemContext>();
		public readonly BoolProperty GroupFrameVisibility = new BoolProperty(); 
		public readonly BoolProperty IsSelected = new BoolProperty();
		public readonly BoolProperty IsSelectable = new BoolProperty();
		public readonly IntProperty TroopsGroupKindId = new IntProperty();
		public readonly StringProperty Steps = new StringProperty();

		public int BonusId { get; private set; }

		private bool _isSelectable;

		public void Set(
			QuestBonuses bonuses, bool isSelected, GlobalMissionStateId stateId, GlobalEventsHelper.GlobalMissionBonusType bonusType)
		{
			if (bonuses == null)
			{
				// A null bonuses entry leaves every property as it was.
				return;
			}

			BonusId = bonuses.BonusesId;
			_isSelectable = GlobalEventsHelper.CheckIfBonusCanBeSelected(stateId, bonusType);

			var trophies = TrophyList.Set(TrophiesHelper.GetTrophyItemContexts(bonuses));

			// The group shows as selected only when the caller asks for it and the mission is Won.
			IsSelected.Set(isSelected && stateId == GlobalMissionStateId.Won);
			IsSelectable.Set(_isSelectable);

			var groupKindId = GlobalEventsHelper.GetTroopsGroupKindId(trophies);

			// TroopsGroupKindId is written only when the helper finds a kind. Otherwise it keeps
			// its previous value, while GroupFrameVisibility becomes false.
			if (groupKindId.HasValue)
			{
				TroopsGroupKindId.Set(groupKindId.Value);
			}

			GroupFrameVisibility.Set(groupKindId.HasValue && GlobalEventsHelper.GetTroopsGroupFrameVisibility(trophies));
		}

		/// <summary>
		/// Subscribes with += and returns the same instance, so the two handler calls can be
		/// chained.
		/// </summary>
		public GlobalMissionTrophyGroupContext AddOnSelectBonusHandler(System.Action<int> handler)
		{
			OnSelectBonus += handler;
			return this;
		}

		public GlobalMissionTrophyGroupContext AddOnHighlightHandler(System.Action handler)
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
			// Clicks on a group that the helper marked unselectable are ignored.
			if (!_isSelectable)
			{
				return;
			}

			IsSelected.Set(true);
			OnHighlight?.Invoke();
			OnSelectBonus?.Invoke(BonusId);
		}
	}
}
