/*
 * Shows the rewards of a finished quest and lets the player choose bonuses. Initialize reads the
 * quest named by State.QuestState, fills the name, the outro text and the reward groups, and keeps
 * a UserRef to the quest state. GetReward checks the choices and passes the selected bonus ids to
 * CloseQuestCmd.
 */
using System.Collections.Generic;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Popups
{
	public class GiftRewardPopupContext : PopupContextRefreshable<GiftRewardPopupContext.State>
	{
		public readonly ContextList<SelectableTrophyItemGroupContext> Rewards = new ContextList<SelectableTrophyItemGroupContext>();
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty Description = new StringProperty();
		public readonly StringProperty ButtonText = new StringProperty();

		private UserRef<QuestState> _questStateRef;

		protected override void Initialize(UserReadContext user)
		{
			// The reference is created before the null check, so GetReward always has one, even
			// when QuestState is null.
			_questStateRef = new UserRef<QuestState>( user, CurrentState.QuestState );

			if (CurrentState.QuestState == null) return;

			var questId = CurrentState.QuestState.QuestId;
			var quest = user.Quests[questId];

			// When the quest is unknown, Name, Description and Rewards keep their previous values.
			if (quest == null) return;

			Name.Set(quest.Name);
			Description.Set(quest.OutroText);
			Rewards.Set(user, TrophiesHelper.GetTrophyItemContexts(user, CurrentState.QuestState));

		}

		public void OnClose()
		{
			Close(true);
		}

		public void GetReward()
		{
			var resultBonuses = new List<int>();
			foreach (var trophyGroupItemContext in Rewards)
			{
				// Any selectable group without a choice stops the claim. A message box is shown,
				// and neither the command nor Close runs.
				if(!trophyGroupItemContext.SelectedBonusId.HasValue && trophyGroupItemContext.IsSelectable)
				{
					AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-GlobalMission-bonusWasNotSelected"),
						DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
					return;
				}

				// A selection is collected from any group that has one, selectable or not. For
				// example, group A with bonus 12 selected and group B with none give [12].
				if (trophyGroupItemContext.SelectedBonusId.HasValue)
				{
					resultBonuses.Add(trophyGroupItemContext.SelectedBonusId.Value);
				}
			}

			new CloseQuestCmd(_questStateRef, resultBonuses).Execute();
			// Claiming closes with false, while OnClose uses true.
			Close(false);
		}

		public class State
		{
			public QuestState QuestState;
		}
	}
}
