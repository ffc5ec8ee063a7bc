/*
 * Shows a quest's reward groups in a tooltip popup that closes itself when its timer runs out. The
 * base class gets the deadline from State through IDeadlineState. Initialize builds the reward
 * groups in the same way as the gift reward popup, but nothing here reads any selection back.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using System;
using Assets.ViewModel.Base.Controls.TrophyItems;

namespace Assets.ViewModel.Base.Popups
{
	public class GiftRewardToolTipPopupContext : CloseByTimerPopupContextRefreshable<GiftRewardToolTipPopupContext.State>
	{
		public class State : IDeadlineState
		{
			public QuestState Quest;

			public DateTime? Deadline { get; set; }
		}

		public readonly ContextList<SelectableTrophyItemGroupContext> Rewards = new ContextList<SelectableTrophyItemGroupContext>();

		protected override void Initialize(UserReadContext user)
		{
			// With no quest, or one the user cannot find, Rewards is left unset.
			if (CurrentState.Quest == null) return;

			var questId = CurrentState.Quest.QuestId;
			var quest = user.Quests[questId];

			if (quest == null) return;

			Rewards.Set(user, TrophiesHelper.GetTrophyItemContexts(user, CurrentState.Quest));

		}

		public void OnClose()
		{
			Close(true);
		}
	}
}
