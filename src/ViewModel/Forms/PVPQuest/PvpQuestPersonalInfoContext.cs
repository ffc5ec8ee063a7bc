/*
 * Fills the personal info tab with the step text, rating place, progress, step bonuses and leader
 * rewards. Subscribe resolves the quest and the user's league, then sends two requests: the rating
 * prizes fill the leader rewards through SetLeaderRewardInfo, and the user's rating updates the
 * place. Refresh clears the loading flag and rebuilds the progress and the step bonus list. It
 * also reopens the PvP form with a default state once the quest is completed or its state id is 0.
 * The two public handlers move to the map or open the friends mail form filtered to enemies.
 */
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Ratings;
using Assets.Model.Gameplay.Ratings.PvP;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.MailFriends;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.PVPQuest
{
    public class PvpQuestPersonalInfoContext : RefreshableContext
    {
        private Model.Gameplay.Quests.Data.Quest _quest;
        /// <summary>
        /// Stays 0 when Subscribe finds no PvP completion data, and the rating id is still built
        /// from it.
        /// </summary>
        private int _userLeagueId;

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

        public readonly PvpQuestProgressContext Progress = new PvpQuestProgressContext();
        public readonly Collection<PvpStepBonusItemContext> StepBonusesList = new Collection<PvpStepBonusItemContext>();
        public readonly Collection<TrophyItemContext> RatingLeaderRewardsList = new Collection<TrophyItemContext>();

        protected override void Initialize(UserReadContext user)
        {
            // True until the first refresh fills the tab.
            IsLoading.Set(true);
        }

        protected override void Subscribe(UserReadContext user)
        {
            if (user.GlobalEvents.PvP == null || user.GlobalEvents.PvP.Completions == null)
                return;

            // Stored here because the prize callback reads _quest later, and Refresh resolves it
            // again.
            _quest = user.Quests[user.GlobalEvents.PvP.QuestId];
            if (_quest == null)
                return;


            if (user.GlobalEvents.PvP.Completions[0].PvP != null)
                _userLeagueId = user.GlobalEvents.PvP.Completions[0].PvP.UserLeague;
            Subscriber.Enable(user.Quests.QuestStateChanged, user.GlobalEvents.PvP);
            // The rating id is built from the quest's prototype and the league.
            // SetLeaderRewardInfo computes the same id again once the prizes have arrived.
            var ratingsId = AppModel.Ratings.GetGlobalMissionRatingId(_quest.PrototypeId, _userLeagueId);
            new GetRatingPrizesCmd(ratingsId)
                .IfOk(cmd => SetLeaderRewardInfo())
                .Execute();
            new GetUserPvPRatingCmd()
                .IfOk(cmd => PlaceInRating.Set(PvpQuestHelper.GetUserPlaceInRating()))
                .Execute();
        }

        protected override void Refresh(UserReadContext user)
        {
            // Loading is cleared on every refresh, even when the guards below return early.
            IsLoading.Set(false);

            var questState = user.GlobalEvents.PvP;
            if (questState == null || questState.Completions == null || questState.Completions[0].PvP == null)
                return;

            _quest = user.Quests[user.GlobalEvents.PvP.QuestId];
            if (_quest == null)
                return;

            var completion = questState.Completions[0].PvP;

            var missionState = PvpQuestHelper.GetPvpQuestState(questState);
            // A default State opens the Description tab, so a finished quest sends the user back
            // to the description.
            if (questState.StateId == QuestStateId.Completed || questState.StateId == 0)
                AppViewModel.Forms.Open(FormType.PvpQuestForm, new PvpQuestContext.State());
            MissionStateId.Set((int) missionState);
            SetMissionSteps();
            Progress.Set(questState);
            PlaceInRating.Set(PvpQuestHelper.GetUserPlaceInRating());
            SetStepBonusesList(completion);
        }

        private void SetLeaderRewardInfo()
        {
            var ratingsId = AppModel.Ratings.GetGlobalMissionRatingId(_quest.PrototypeId, _userLeagueId);
            // Reads the prize at index 0 of that rating. If there is no prize, the leader list
            // keeps its previous content.
            var reward = AppModel.Ratings.GetPrize(ratingsId, 0);

            if (reward == null)
                return;

            RatingLeaderRewardsList.Set(PrizeHelper.CreateTrophyItemContextList(reward));
        }

        private void SetStepBonusesList(QuestCompletionPvP completion)
        {
            // Builds one item per bonus, passing the whole completion along. For example, three
            // bonuses become steps 0, 1 and 2.
            StepBonusesList.Set(completion.Bonuses.Select((bonus, index) => new PvpStepBonusItemContext.Params
            {
                Completion = completion,
                CurrStepBonus = bonus,
                CurrStepIndex = index
            }));
        }

        private void SetMissionSteps()
        {
            StepsText.SetLocalizedValue("forms-pvpQuest-questSteps");
        }

        public void OnClickGoOnMap()
        {
            // Closes the form before switching the main scene to the map.
            AppViewModel.Forms.Close();
            AppViewModel.MainScene.OpenMap();
        }

        public void OnClickOpenNotes()
        {
            // The friends form opens already filtered to enemies.
            AppViewModel.Forms.Open(FormType.MailFriendsForm, new MailFriendsContext.State
            {
                FilterType = MailFriendsContext.FriendsFilterType.Enemies
            });
        }
    }
}
