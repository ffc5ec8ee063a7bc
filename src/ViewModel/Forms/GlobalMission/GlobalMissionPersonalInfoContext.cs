/*
 * Drives the player's personal panel for the active global mission: progress, league, rating
 * place, step text and two reward lists, each split into two halves. Subscribe listens for state
 * changes of the mission's quest and asks the server for the player's rating place. Refresh then
 * rebuilds every property from the first completion of the quest state. IsLoading is raised at the
 * start of each Refresh and cleared only after every step, including both bonus lists, has run.
 */
using System.Collections.Generic;

using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Ratings.GlobalMission;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Radar;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Questinfo;

namespace Assets.ViewModel.Forms.GlobalMission
{
	public class GlobalMissionPersonalInfoContext : RefreshableContext
	{
		public readonly StringProperty StepsText = new StringProperty();
		public readonly StringProperty LeagueName = new StringProperty();
		public readonly StringProperty PlaceInRating = new StringProperty();
		public readonly StringProperty PlayerBonusContribution = new StringProperty();
		public readonly StringProperty TotalCollectedBonus = new StringProperty();
		public readonly FloatProperty ProgressValue = new FloatProperty();
		public readonly FloatProperty MaxBonus = new FloatProperty();
		public readonly IntProperty MissionStateId = new IntProperty();
		public readonly StringProperty BonusImageUrl = new StringProperty();
		public readonly BoolProperty CurrentBonusesEmpty = new BoolProperty();
		public readonly BoolProperty VirtualBonusesEmpty = new BoolProperty();
		public readonly BoolProperty IsLoading = new BoolProperty();

		public readonly Collection<GlobalMissionTrophyItemContext> CurrentRewardsListFirstPart = new Collection<GlobalMissionTrophyItemContext>();
		public readonly Collection<GlobalMissionTrophyItemContext> CurrentRewardsListSecondPart = new Collection<GlobalMissionTrophyItemContext>();

		public readonly Collection<GlobalMissionTrophyItemContext> VirtualRewardsListFirstPart = new Collection<GlobalMissionTrophyItemContext>();
		public readonly Collection<GlobalMissionTrophyItemContext> VirtualRewardsListSecondPart = new Collection<GlobalMissionTrophyItemContext>();

		private Quest _quest;

		/// <summary>
		/// Starts in the loading state so the view shows a loader until the first complete Refresh
		/// clears it.
		/// </summary>
		protected override void Initialize(UserReadContext user)
		{
			IsLoading.Set(true);
		}

		protected override void Subscribe(UserReadContext user)
		{
			// Without an active global mission nothing is subscribed, so no change event reaches
			// Refresh and no rating request is sent.
			if (user.GlobalEvents.GlobalMission == null)
				return;

			Subscriber.Enable(user.Quests.QuestStateChanged, user.GlobalEvents.GlobalMission);

			// The rating request finishes later; Refresh fills PlaceInRating from the same helper,
			// so the shown place may change once the request succeeds.
			UpdateUserRating();
		}

		protected override void Refresh(UserReadContext user)
		{
			IsLoading.Set(true);
			QuestState questState = user.GlobalEvents.GlobalMission;

			// Each early return here and below leaves IsLoading true, so the view keeps its loader
			// while data is missing.
			if (questState == null || questState.Completions == null || questState.Completions[0].GlobalMission == null)
				return;

			// A completed mission opens the global mission form, but the method does not return
			// and still fills this panel.
			if (questState.StateId == QuestStateId.Completed)
				AppViewModel.Forms.Open(FormType.GlobalMissionForm, new GlobalMissionContext.State());

			_quest = user.Quests[user.GlobalEvents.GlobalMission.QuestId];
			if (_quest == null)
				return;

			QuestCompletionGlobalMission completion = questState.Completions[0].GlobalMission;
			_quest = user.Quests[user.GlobalEvents.GlobalMission.QuestId];
			GlobalMissionStateId missionStateId = completion.State;

			MissionStateId.Set((int)missionStateId);

			SetMissionSteps();
			SetProgressInfo(completion);
			LeagueName.Set(GlobalEventsHelper.GetGlobalMissionLeagueName(completion.UserLeague));
			PlaceInRating.Set(GlobalEventsHelper.GetPlaceUserInRating());
			BonusImageUrl.Set(_quest.GlobalMissionBonusIconUrl);

			// Bonus slots defined on the quest take priority; the quest state's slots are used
			// only when the quest has none.
			List<SelectableBonusSlot> selectableBonus = _quest.SelectableBonuses ?? questState.SelectableBonuses;
			if (selectableBonus == null)
				return;

			// Both lists are filled before IsLoading is cleared.
			SetCurrentBonuses(user, questState, completion, selectableBonus);
			SetVirtualBonuses(user, questState, _quest, completion, selectableBonus);

			IsLoading.Set(false);
		}

		private void SetVirtualBonuses(UserReadContext user, QuestState questState, Quest quest, QuestCompletionGlobalMission completion, List<SelectableBonusSlot> selectableBonus)
		{
			List<GlobalMissionTrophyItemContext.VirtualBonusParams> virtualBonusList = GlobalEventsHelper.GetVirtualBonusesList(user, questState, selectableBonus, quest);
			Collection<GlobalMissionTrophyItemContext> firstPartContext;
			Collection<GlobalMissionTrophyItemContext> secondPartContext;

			// The helper turns the parameter list into item contexts and splits them into the two
			// collections assigned to the halves below.
			GlobalEventsHelper.DivideBonusesListInHalf(virtualBonusList, out firstPartContext, out secondPartContext);

			VirtualRewardsListFirstPart.Set(firstPartContext);
			VirtualRewardsListSecondPart.Set(secondPartContext);

			// Virtual bonuses also count as empty whenever the mission is not InProgress, e.g. a
			// Won mission sets the flag even with a non-empty list, while both halves are still
			// filled.
			VirtualBonusesEmpty.Set(virtualBonusList == null || !virtualBonusList.AotAny() || completion.State != GlobalMissionStateId.InProgress);
		}

		private void SetCurrentBonuses(UserReadContext user, QuestState questState, QuestCompletionGlobalMission completion, List<SelectableBonusSlot> selectableBonus)
		{
			List<GlobalMissionTrophyItemContext.CurrentBonusParams> bonusList = GlobalEventsHelper.GetCurrentBonusesList(user, questState, selectableBonus, completion);
			Collection<GlobalMissionTrophyItemContext> firstPartContext;
			Collection<GlobalMissionTrophyItemContext> secondPartContext;

			GlobalEventsHelper.DivideBonusesListInHalf(bonusList, out firstPartContext, out secondPartContext);

			CurrentRewardsListFirstPart.Set(firstPartContext);
			CurrentRewardsListSecondPart.Set(secondPartContext);

			// Unlike the virtual list, this empty flag depends only on the list itself, not on the
			// mission state.
			CurrentBonusesEmpty.Set(bonusList == null || !bonusList.AotAny());
		}

		private void SetMissionSteps()
		{
			string questSteps = QuestsHelper.GetQuestSteps(_quest, false);
			bool hasText = !string.IsNullOrEmpty(questSteps);

			// Empty step text leaves StepsText unchanged, so text from an earlier Refresh stays
			// visible.
			if (hasText)
				StepsText.Set(questSteps);
		}

		/// <summary>
		/// Reads _quest, so it must run after Refresh has assigned it.
		/// </summary>
		private void SetProgressInfo(QuestCompletionGlobalMission completion)
		{
			TotalCollectedBonus.Set(GlobalEventsHelper.GetTotalCollectedBonusText(completion));
			PlayerBonusContribution.Set(GlobalEventsHelper.GetPlayerBonusContributionText(completion, _quest));
			ProgressValue.Set(GlobalEventsHelper.GetCollectionProgressvalue(completion));
			MaxBonus.Set(completion.BonusTotalRequired);
		}

		private void UpdateUserRating()
		{
			// Only on success is the place re-read; a failed request leaves the value from the
			// last Refresh.
			new GetUserGlobalMissionRatingCmd()
				.IfOk((IGameCmd cmd) =>
				{
					PlaceInRating.Set(GlobalEventsHelper.GetPlaceUserInRating());
				})
				.Execute();
		}

		public void OnClickRadarButton()
		{
			// Opens the radar form straight on its raid locations tab.
			AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State { TabToOpen = RadarContext.Tab.RaidLocations });
		}

		public void OnClickGlobalMissionInfo()
		{
			// Passes no state, unlike the completion path in Refresh, which passes a new
			// GlobalMissionContext.State.
			AppViewModel.Forms.Open(FormType.GlobalMissionForm, null);
		}
	}
}
