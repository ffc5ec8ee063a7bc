/*
 * Shows the player's own global mission status: step text, league name, place in rating, progress,
 * and the current and virtual reward lists. Subscribe ties refreshes to quest state changes for
 * the global mission and starts a rating request; when that request succeeds, it rewrites
 * PlaceInRating. Refresh then reads the first completion entry of the mission state and fills the
 * properties. Each reward list is split by a helper into a first and a second part, forming two
 * columns of GlobalMissionTrophyItemContext. The nested Progress context is a separate
 * RefreshableContext with its own Subscribe and Refresh.
 */
namespace Assets.ViewModel.Base.Forms.GlobalMission
{
	using Assets.Model.Base.Common.Misc;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Base.Gameplay.Quests.Completions;
	using Assets.Model.Base.Gameplay.Quests.Data;
	using Assets.Model.Base.Gameplay.Ratings;
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Base.Forms.Questinfo;
	using Assets.ViewModel.Base.Forms.Radar;

	public class GlobalMissionPersonalInfoContext : RefreshableContext
	{
		public readonly StringProperty StepsText = new StringProperty();
		public readonly StringProperty LeagueName = new StringProperty();
		public readonly StringProperty PlaceInRating = new StringProperty();
		public readonly IntProperty MissionStateId = new IntProperty();
		public readonly BoolProperty CurrentBonusesEmpty = new BoolProperty();
		public readonly BoolProperty VirtualBonusesEmpty = new BoolProperty();
		public readonly BoolProperty IsLoading = new BoolProperty();

		public readonly GlobalMissionProgressContext Progress = new GlobalMissionProgressContext();
		public readonly Collection<GlobalMissionTrophyItemContext> CurrentRewardsListFirstPart = new Collection<GlobalMissionTrophyItemContext>();
		public readonly Collection<GlobalMissionTrophyItemContext> CurrentRewardsListSecondPart = new Collection<GlobalMissionTrophyItemContext>();
		public readonly Collection<GlobalMissionTrophyItemContext> VirtualRewardsListFirstPart = new Collection<GlobalMissionTrophyItemContext>();
		public readonly Collection<GlobalMissionTrophyItemContext> VirtualRewardsListSecondPart = new Collection<GlobalMissionTrophyItemContext>();

		/// <summary>
		/// Quest definition looked up by the mission state's QuestId in Refresh. SetMissionSteps
		/// reads this field, so it must be assigned before that call.
		/// </summary>
		private Quest _quest;

		protected override void Initialize(UserReadContext user)
		{
			// Loading is flagged before the first refresh, so the view starts in its loading
			// state.
			IsLoading.Set(true);
		}

		protected override void Subscribe(UserReadContext user)
		{
			// Without an active global mission, nothing is subscribed and no rating request is
			// made.
			if (user.GlobalEvents.GlobalMission == null)
			{
				return;
			}

			Subscriber.Enable(user.Quests.QuestStateChanged, user.GlobalEvents.GlobalMission);

			UpdateUserRating();
		}

		protected override void Refresh(UserReadContext user)
		{
			// The flag is raised on each refresh and cleared only at the end, so every early
			// return below leaves the view marked as loading.
			IsLoading.Set(true);

			var questState = user.GlobalEvents.GlobalMission;

			if (questState == null || questState.Completions == null || questState.Completions[0].GlobalMission == null)
			{
				return;
			}

			// A completed mission also opens the main global mission form with a fresh State. The
			// rest of the refresh still runs after that.
			if (questState.StateId == QuestStateId.Completed)
			{
				AppViewModel.Forms.Open(FormType.GlobalMissionForm, new GlobalMissionContext.State());
			}

			_quest = user.Quests[user.GlobalEvents.GlobalMission.QuestId];

			if (_quest == null)
			{
				return;
			}

			var completion = questState.Completions[0].GlobalMission;
			var state = completion.State;

			MissionStateId.Set((int)state);
			// Runs after _quest is assigned, because SetMissionSteps reads that field rather than
			// taking a parameter.
			SetMissionSteps();

			LeagueName.Set(GlobalEventsHelper.GetGlobalMissionLeagueName(completion.UserLeague));
			// Uses the position currently stored in Ratings. UpdateUserRating rewrites the same
			// property when its request succeeds.
			PlaceInRating.Set(GlobalEventsHelper.GetUserPlaceInRatingString(Ratings.GlobalMissionRatingPosition));

			SetCurrentBonuses(user, questState, completion);
			SetVirtualBonuses(user, questState, _quest, completion);

			IsLoading.Set(false);
		}

		private void SetVirtualBonuses(UserReadContext user,
			QuestState questState, Quest quest, QuestCompletionGlobalMission completion)
		{
			var virtualBonusesList = GlobalEventsHelper.GetVirtualBonusesList(user, questState, quest);
			Collection<GlobalMissionTrophyItemContext> firstList, secondList;

			GlobalEventsHelper.DivideBonusesListInHalf(virtualBonusesList, out firstList, out secondList);

			VirtualRewardsListFirstPart.Set(firstList);
			VirtualRewardsListSecondPart.Set(secondList);

			// Virtual rewards are flagged empty when the list is null or has no items, and also
			// whenever the mission state is anything other than InProgress.
			VirtualBonusesEmpty.Set(virtualBonusesList == null || virtualBonusesList.Count == 0
				|| completion.State != GlobalMissionStateId.InProgress);
		}

		private void SetCurrentBonuses(UserReadContext user, QuestState questState, QuestCompletionGlobalMission completion)
		{
			var currentBonusesList = GlobalEventsHelper.GetCurrentBonusesList(user, questState, completion);
			Collection<GlobalMissionTrophyItemContext> firstList, secondList;

			GlobalEventsHelper.DivideBonusesListInHalf(currentBonusesList, out firstList, out secondList);

			CurrentRewardsListFirstPart.Set(firstList);
			CurrentRewardsListSecondPart.Set(secondList);

			CurrentBonusesEmpty.Set(currentBonusesList == null || currentBonusesList.Count == 0);
		}

		private void SetMissionSteps()
		{
			var steps = QuestsHelper.GetQuestSteps(_quest, false);
			// A null or empty steps string leaves the previous StepsText untouched instead of
			// clearing it.
			var showSteps = !string.IsNullOrEmpty(steps);

			if (showSteps)
			{
				StepsText.Set(steps);
			}
		}

		private void UpdateUserRating()
		{
			new GetUserGlobalMissionRatingCmd().IfOk((cmd) =>
				{
					PlaceInRating.Set(GlobalEventsHelper.GetUserPlaceInRatingString(Ratings.GlobalMissionRatingPosition));
				}).Execute();
		}

		public void OnClickRadarButton()
		{
			AppViewModel.Forms.Open(Assets.ViewModel.Base.Forms.FormType.RadarForm,
				new RadarContext.State { TabToOpen = RadarContext.Tab.RaidLocations });
		}

		public void OnClickGlobalMissionInfo()
		{
			// Unlike the Completed branch of Refresh, this opens the form with a null state.
			AppViewModel.Forms.Open(Assets.ViewModel.Base.Forms.FormType.GlobalMissionForm, null);
		}
	}
}
