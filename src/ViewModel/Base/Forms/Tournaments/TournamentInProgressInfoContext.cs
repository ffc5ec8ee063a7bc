/*
 * Fills the in-progress section of a tournament from one quest state: reward, requirement list,
 * progress and a one-line general info text. Set returns early and keeps the previous values when
 * the state, its completions, the first completion's tournament data or the quest is missing. Only
 * the first completion is read.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
	public class TournamentInProgressInfoContext : SimpleContext, ISettableContext2<QuestState>
    {
        public readonly Collection<TournamentRequirmentItemContext> RequirmentsList =
            new Collection<TournamentRequirmentItemContext>();

        public readonly TournamentProgressContext Progress = new TournamentProgressContext();
        public readonly TournamentRewardContext Reward = new TournamentRewardContext();
        public readonly BoolProperty BonusScaleCoeffExistance = new BoolProperty();
        public readonly StringProperty GeneralInfoText = new StringProperty();

        public TournamentInProgressInfoContext()
        {
        }

        public void Set(UserReadContext user, QuestState questState)
        {
            // Only Completions[0] is checked, because the tournament data of this quest lives in
            // the first completion.
            if (questState == null || questState.Completions == null || questState.Completions[0].Tournament == null)
            {
                return;
            }
            var quest = user.Quests[questState.QuestId];
            if (quest == null)
            {
                return;
            }

            Reward.Set(user, questState);
            // The requirement rows are built by TournamentHelper from the user and quest state,
            // then replace the collection's contents.
            RequirmentsList.Set(TournamentHelper.GetRequimentsParams(user, questState));
            Progress.Set(user, questState);

            GeneralInfoText.Set(GetGeneralTextInfo(user, quest, questState));
        }

        private static string GetGeneralTextInfo(UserReadContext user, Quest quest, QuestState questState)
        {
            // A quest with no statistics weights gets no general text at all.
            if (quest == null || quest.StatisticsWeights.Count == 0 || questState == null)
            {
                return string.Empty;
            }
            var completion = questState.Completions[0].Tournament;
            var alliancePoints = TournamentHelper.GetTournamentAlliancePointsBonuses(user, quest, questState);
            // The required points matter only when alliance bonuses exist; otherwise they are 0
            // and the plain text is used.
            var requredPoints = alliancePoints==null?0:quest.UserRequiredPoints;
            // Example: alliance bonuses exist, UserRequiredPoints is 100 and AllianceUserPoints is
            // 40. Then 40 < 100, so the placeholder text is shown with 100 filled in.
            var noAlliancePointsReward = alliancePoints != null && completion.AllianceUserPoints < requredPoints;

            return noAlliancePointsReward
                ? Localizer.Instance.Localize("form-tournament-generalInfo-allianceReward-placeholder",
                    requredPoints)
                : Localizer.Instance.Localize("form-tournament-generalInfo");
        }
    }
}
