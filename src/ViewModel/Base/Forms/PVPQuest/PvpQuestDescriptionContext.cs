/*
 * Fills the description tab of the PvP quest form from the user's PvP event: title, text, state
 * ids, start-button caption, remaining time, progress and, once won, the reward list. Refresh
 * recomputes all of it from the event. While the event is not Completed, a normalized tick counts
 * the remaining time down and marks the context dirty when it runs out. OnPvpStart is the
 * second-button action: it either starts a new quest or closes the existing one and then the form,
 * and a successful start raises OnPvpQuestStarted for the parent form.
 */
using System;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Common.Misc;
using Assets.Model.Common.Misc;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Gameplay.Ratings;
using Assets.Model.Gameplay.Ratings.PvP;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.ViewModel.Forms.PVPQuest;
using PvpQuestState = Assets.Model.Common.Misc.PvpQuestHelper.PvpQuestState;

namespace Assets.ViewModel.Base.Forms.PVPQuest
{
	public class PvpQuestDescriptionContext : RefreshableContext
	{
		public readonly StringProperty TextTitle = new StringProperty();
		public readonly StringProperty Duration = new StringProperty();
		public readonly StringProperty Text = new StringProperty();
		public readonly StringProperty StartMissionButtonText = new StringProperty();
		public readonly IntProperty MissionStateId = new IntProperty();
		public readonly IntProperty GlobalMissionState = new IntProperty();
		public readonly BoolProperty IsLoading = new BoolProperty();
		public readonly BoolProperty SelectableBonusExistance = new BoolProperty();
		public readonly BoolProperty CurrentBonusesEmpty = new BoolProperty();
		public readonly Collection<TrophyItemContext> RewardsList = new Collection<TrophyItemContext>();
		public readonly PvpQuestProgressContext Progress = new PvpQuestProgressContext();

		private Quest _quest;
		/// <summary>
		/// Reference to the event state taken in Refresh and used by both close-quest paths in
		/// OnPvpStart.
		/// </summary>
		private UserRef<QuestState> _questStateRef;

		/// <summary>
		/// Raised only after StartQuestCmd succeeds.
		/// </summary>
		public event Action OnPvpQuestStarted;

		protected override void Subscribe(UserReadContext user)
		{
			if (user.GlobalEvents.PvP != null)
			{
				Subscriber.Enable(user.Quests.QuestStateChanged, user.GlobalEvents.PvP);
				// A completed event needs no countdown, so the per-tick refresh is enabled only
				// while it is still running.
				if (user.GlobalEvents.PvP.StateId != QuestStateId.Completed)
				{
					Subscriber.EnableOnNormalized(user);
				}
			}
		}

		protected override void Refresh(UserReadContext user)
		{
			if (user.GlobalEvents.PvP != null)
			{
				_quest = user.Quests[user.GlobalEvents.PvP.QuestId];
				// Both fields are stored before the completion check below, so they are current
				// even when the rest of Refresh returns early.
				_questStateRef = new UserRef<QuestState>(user, user.GlobalEvents.PvP);
				QuestState pvpState = user.GlobalEvents.PvP;
				if (pvpState == null || pvpState.Completions == null || pvpState.Completions[0].PvP == null)
				{
					return;
				}
				QuestCompletionPvP completion = pvpState.Completions[0].PvP;
				PvpQuestState pvpQuestState = PvpQuestHelper.GetPvpQuestState(pvpState);
				Text.Set(PvpQuestHelper.GetDescriptionText(_quest, pvpQuestState, completion.PointsGathered));
				MissionStateId.Set((int)pvpQuestState);
				TextTitle.Set(PvpQuestHelper.GetTitleText(pvpQuestState, pvpState.StateId, completion.PointsGathered));
				GlobalMissionState.Set((int)pvpState.StateId);
				// While the quest is in progress the start-button caption is left as it was;
				// otherwise it depends on the event state and on whether the completion carries a
				// reward.
				if (pvpState.StateId != QuestStateId.InProgress)
				{
					StartMissionButtonText.Set(PvpQuestHelper.GetStartMissionButtonText(pvpState.StateId, PvpQuestHelper.GetPvpQuestReward(completion) != null));
				}
				// Only these two states do extra work: a running quest shows its remaining time
				// and progress, and a won one fetches its reward.
				switch (pvpQuestState)
				{
				case PvpQuestState.InProgress:
					SetDurationTime(user);
					Progress.Set(pvpState);
					break;
				case PvpQuestState.Won:
					UpdateQuest();
					break;
				}
			}
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			TimeSpan? missionTime = PvpQuestHelper.GetMissionTime(user);
			if (missionTime.HasValue && missionTime.Value.TotalSeconds > 0.0)
			{
				Duration.Set(DateFormatHelper.GetDateTimeString(missionTime.Value, DateFormatModes.Full, true, false));
				return;
			}
			// Once the remaining time is missing or not positive, ticking stops and a full refresh
			// is requested so the text and state show the ended event.
			Subscriber.DisableOnNormalized();
			MarkAsDirty();
		}

		private void UpdateQuest()
		{
			// IsLoading is raised when the rating request starts and cleared on either success or
			// error.
			new GetUserPvPRatingCmd().IfStarting(delegate
			{
				IsLoading.Set(true);
			}).IfOk(delegate
			{
				IsLoading.Set(false);
				// The callback opens its own user read rather than using the one from Refresh; the
				// rewards list is left unchanged when no reward is found.
				using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
				{
					if (user.GlobalEvents.PvP != null && user.GlobalEvents.PvP.Completions != null)
					{
						QuestCompletionPvP completion = user.GlobalEvents.PvP.Completions[0].PvP;
						QuestBonuses pvpQuestReward = PvpQuestHelper.GetPvpQuestReward(completion);
						if (pvpQuestReward != null)
						{
							RewardsList.Set(QuestRewardHelper.CreateTrophyItemContextList(pvpQuestReward));
						}
					}
				}
			}).IfError(delegate
			{
				IsLoading.Set(false);
			})
				.Execute();
		}

		private static void ExecuteCollectRewardCmd(UserRef<QuestState> questStateRef)
		{
			// Closing a won quest collects its reward; on success the form that was open before
			// this one is shown again.
			new CloseQuestCmd(questStateRef, null).IfOk(delegate
			{
				AppViewModel.Forms.OpenPreviousSync();
			}).Execute();
		}

		private void StartPvpQuest()
		{
			if (_quest != null)
			{
				new StartQuestCmd(_quest.Id).IfOk(delegate
				{
					if (this.OnPvpQuestStarted != null)
					{
						this.OnPvpQuestStarted();
					}
				}).Execute();
			}
		}

		private void SetDurationTime(UserReadContext user)
		{
			TimeSpan? missionTime = PvpQuestHelper.GetMissionTime(user);
			if (missionTime.HasValue && missionTime.Value.TotalSeconds > 0.0)
			{
				Duration.Set(DateFormatHelper.GetDateTimeString(missionTime.Value, DateFormatModes.Full, true, false));
			}
		}

		public void OnPvpStart()
		{
			bool isNew;
			QuestState questState;
			// The user read is held only for these two values and released before any command is
			// issued.
			using (UserReadContext context = AppModel.ReadUser())
			{
				isNew = GlobalEventsHelper.CheckIfPvpQuestIsNew(context);
				questState = context.GlobalEvents.PvP;
			}
			// A new quest is started and the form stays open, so the started event can switch it
			// to the personal-info tab.
			if (isNew)
			{
				StartPvpQuest();
				return;
			}
			else
			{
				if (questState == null)
				{
					return;
				}
				if (PvpQuestHelper.GetPvpQuestState(questState) == PvpQuestState.Won)
				{
					ExecuteCollectRewardCmd(_questStateRef);
				}
				else
				{
					// Any state other than Won just closes the quest and, on success, closes the
					// form synchronously.
					new CloseQuestCmd(_questStateRef, null).IfOk(delegate
					{
						AppViewModel.Forms.CloseSync();
					}).Execute();
				}
			}
			// Reached from both close branches; the form is closed right after the command is
			// issued, without waiting for its callbacks.
			AppViewModel.Forms.Close();
		}
	}
}
