/*
 * Fills the personal-info tab of the PvP quest form: the player's place in the rating, the step
 * bonuses, progress and the rewards for the rating leader. Subscribe caches the player's league id
 * from the PvP completion. Refresh combines that id with the quest prototype to pick the rating
 * whose prizes it requests. Each refresh issues two commands, one loading rating prizes and one
 * updating the player's rating position, and each writes into the properties only when it
 * succeeds.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Misc;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Base.Gameplay.Ratings.PvP;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.Questinfo;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.ViewModel.Base.Forms.PVPQuest
{
	public class PvpQuestPersonalInfoContext : RefreshableContext
	{
		public readonly StringProperty LeagueName = new StringProperty();
		public readonly StringProperty PlaceInRating = new StringProperty();
		public readonly StringProperty PlayerBonusContribution = new StringProperty();
		public readonly StringProperty TotalCollectedBonus = new StringProperty();
		public readonly StringProperty BonusImageUrl = new StringProperty();
		public readonly FloatProperty ProgressValue = new FloatProperty();
		public readonly FloatProperty MaxBonus = new FloatProperty();
		public readonly IntProperty MissionStateId = new IntProperty();
		public readonly BoolProperty CurrentBonusesEmpty = new BoolProperty();
		public readonly BoolProperty VirtualBonusesEmpty = new BoolProperty();
		public readonly BoolProperty IsLoading = new BoolProperty();
		public readonly PvpQuestProgressContext Progress = new PvpQuestProgressContext();

		public readonly Collection<PvpStepBonusItemContext> StepBonusesList = new Collection<PvpStepBonusItemContext>();
		public readonly Collection<TrophyItemContext> RatingLeaderRewardsList = new Collection<TrophyItemContext>();

		private Quest _quest;
		/// <summary>
		/// Set in Subscribe and kept until the next Subscribe; it stays 0 if the completion had no
		/// PvP data at that point.
		/// </summary>
		private int _userLeagueId;

		protected override void Subscribe(UserReadContext user)
		{
			if (user.GlobalEvents.PvP != null && user.GlobalEvents.PvP.Completions != null)
			{
				if (user.GlobalEvents.PvP.Completions[0].PvP != null)
				{
					_userLeagueId = user.GlobalEvents.PvP.Completions[0].PvP.UserLeague;
				}
				Subscriber.Enable(user.Quests.QuestStateChanged, user.GlobalEvents.PvP);
			}
		}

		protected override void Refresh(UserReadContext user)
		{
			QuestState pvpState = user.GlobalEvents.PvP;
			if (pvpState != null && pvpState.Completions != null && pvpState.Completions[0].PvP != null)
			{
				_quest = user.Quests[user.GlobalEvents.PvP.QuestId];
				if (_quest != null)
				{
					QuestCompletionPvP completion = pvpState.Completions[0].PvP;
					PvpQuestState pvpQuestState = PvpQuestHelper.GetPvpQuestState(pvpState);
					// A completed or closed event reopens the PvP form with a fresh state, whose
					// default TabToOpen is Description; the rest of this refresh still runs.
					if (pvpState.StateId == QuestStateId.Completed || pvpState.StateId == QuestStateId.Closed)
					{
						AppViewModel.Forms.Open(FormType.PvpQuestForm, new PvpQuestContext.State());
					}
					MissionStateId.Set((int)pvpQuestState);
					Progress.Set(pvpState);
					// Shown at once from cached rating data and set again once GetUserPvPRatingCmd
					// succeeds.
					PlaceInRating.Set(PvpQuestHelper.GetUserPlaceInRating());
					SetStepBonusesList(completion);
					RatingType globalMissionRatingId = AppModel.Ratings.GetGlobalMissionRatingId(_quest.PrototypeId, _userLeagueId);
					// IsLoading covers only this prize request; the rating-position request below
					// does not touch it.
					new GetRatingPrizesCmd(globalMissionRatingId).IfStarting(delegate
					{
						IsLoading.Set(true);
					}).IfFinished(delegate
					{
						IsLoading.Set(false);
					}).IfOk(delegate
					{
						SetLeaderRewardInfo();
					})
						.Execute();
					new GetUserPvPRatingCmd().IfOk(delegate
					{
						PlaceInRating.Set(PvpQuestHelper.GetUserPlaceInRating());
					}).Execute();
				}
			}
		}

		private void SetLeaderRewardInfo()
		{
			RatingType globalMissionRatingId = AppModel.Ratings.GetGlobalMissionRatingId(_quest.PrototypeId, _userLeagueId);
			// Takes the prize for position 0 of the league's rating; the leader list is left
			// unchanged if there is none.
			UserPrize prize = AppModel.Ratings.GetPrize(globalMissionRatingId, 0);
			if (prize != null)
			{
				RatingLeaderRewardsList.Set(TrophiesHelper.GetTrophyItemContexts(prize, default(SourceDependedParameters)));
			}
		}

		private void SetStepBonusesList(QuestCompletionPvP completion)
		{
			// Builds one item per step bonus, each given the whole completion and its own index,
			// so three bonuses give indices 0, 1 and 2.
			StepBonusesList.Set(completion.Bonuses.Select((StepBonuses bonus, int index) => new PvpStepBonusItemContext.Params
			{
				Completion = completion,
				CurrStepBonus = bonus,
				CurrStepIndex = index
			}));
		}

		public void OnClickGoOnMap()
		{
			// The form is closed before the map opens.
			AppViewModel.Forms.Close();
			AppViewModel.MainScene.OpenMap();
		}

		public void OnClickOpenNotes()
		{
			AppViewModel.Forms.Open(FormType.MailFriendsForm, new MailFriendsContext.State
			{
				FilterType = MailFriendsContext.FriendsFilterType.Enemies
			});
		}
	}
}
