/*
 * Builds the view for a finished tournament from the quest's bonus scales. It fills three reward
 * groups (personal, alliance, and alliance-only) and records for each group whether a reward
 * choice is still pending. From this it derives the won or lost state, the texts and the button
 * label. OnClick checks that every non-empty group has a selection, sends CloseQuestCmd with the
 * chosen reward ids, and on success closes the forms and opens the sector. Share posts a
 * tournament-place story to Facebook.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base;
using Assets.ViewModel;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.Model.Base.Common.SocialInteraction.Facebook.Sharing;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
    public class TournamentCompletedInfoContext : SimpleContext, ISettableContext2<QuestState>
    {
        private UserRef<QuestState> _questStateRef;
        /// <summary>
        /// Prevents a second CloseQuestCmd while one is running; it is cleared when the command
        /// finishes, whether or not it succeeded.
        /// </summary>
        private bool _commandInProgress;
        /// <summary>
        /// Set in Set; OnClick collects reward ids only when this is Won.
        /// </summary>
        private PvpQuestState _tournameQuestState;

        public readonly Collection<TournamentTrophyGroupItemContext> PersonalRewards = new Collection<TournamentTrophyGroupItemContext>();
        public readonly Collection<TournamentTrophyGroupItemContext> AllianceRewards = new Collection<TournamentTrophyGroupItemContext>();
        public readonly Collection<TournamentTrophyGroupItemContext> JustAllianceRewards = new Collection<TournamentTrophyGroupItemContext>();
        public readonly BoolProperty PersonalSelectableBonusExistance = new BoolProperty();
        public readonly BoolProperty AllianceSelectableBonusExistance = new BoolProperty();
        public readonly BoolProperty JustAllianceSelectableBonusExistance = new BoolProperty();
        public readonly DoubleProperty BonusScaleCoef = new DoubleProperty();
        public readonly StringProperty Text = new StringProperty();
        public readonly StringProperty MultipierDescriptionText = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();
        public readonly IntProperty TournamentStateId = new IntProperty();
        public readonly BoolProperty FacebookSharing = new BoolProperty();

        /// <summary>
        /// Returns without changes if there is no tournament completion or the quest has no
        /// statistics weights.
        /// </summary>
        public void Set(UserReadContext user, QuestState questState)
        {
            if (questState == null || questState.Completions == null || questState.Completions[0].Tournament == null)
                return;

            var quest = user.Quests[questState.QuestId];

            if (quest == null || quest.StatisticsWeights == null || quest.StatisticsWeights.Count == 0)
                return;

            _questStateRef = UserRef.Make(user, questState);
            var tournament = questState.Completions[0].Tournament;
            var multiplierDisplayState = TournamentHelper.GetTournamentInfoDisplayState(user, quest, questState);
            var bonusScalesCoeff = TournamentHelper.GetTournamentMultiplier(quest, tournament, questState, multiplierDisplayState);

            var personalBonusScales = quest.TournamentUserPointsBonuses;
            var collectedPoints = TournamentHelper.GetTotalCollectedUserPoints(tournament.GatheredUserPoints);
            var allianceBonusScales = TournamentHelper.GetTournamentAlliancePointsBonuses(quest, multiplierDisplayState);
            // With no alliance scales the limit is 0, so the check below always passes. Example:
            // UserRequiredPoints is 100 and AllianceUserPoints is 80, so allianceOnlyBonusScales
            // becomes null.
            var userPointsLimit = allianceBonusScales == null ? 0 : quest.UserRequiredPoints;
            var allianceOnlyBonusScales = tournament.AllianceUserPoints >= userPointsLimit ? allianceBonusScales : null;

            var trophyParams = new TournamentTrophyGroupParams
            {
                BonusScales = personalBonusScales,
                QuestState = questState,
                Quest = quest,
                BonusScaleCoeff = bonusScalesCoeff,
                CollectedPoints = collectedPoints,
            };

            var allianceTrophyParams = new List<TournamentTrophyGroupItemContext.Params>();
            // The helper gets allianceTrophyParams by ref, and whatever it leaves there is
            // appended to the personal list.
            var trophies = TournamentRewardHelper.GetTournamentTrophyParams(user, trophyParams, ref allianceTrophyParams);
            trophies.AddRange(allianceTrophyParams);
            PersonalRewards.Set(user, trophies);

            // The same params object is reused, with scales and points switched to the alliance's;
            // quest, state and coefficient stay the same.
            trophyParams.BonusScales = allianceOnlyBonusScales;
            trophyParams.CollectedPoints = tournament.AllianceOverallPoints;
            var allianceTrophies = TournamentRewardHelper.GetTournamentTrophyParams(user, trophyParams, ref allianceTrophyParams);
            AllianceRewards.Set(user, allianceTrophies);

            // Shows the by-ref list as it stands after both helper calls.
            JustAllianceRewards.Set(user, allianceTrophyParams);
            PersonalSelectableBonusExistance.Set(IsRewardExistance(PersonalRewards));
            AllianceSelectableBonusExistance.Set(IsRewardExistance(AllianceRewards));
            JustAllianceSelectableBonusExistance.Set(IsRewardExistance(JustAllianceRewards));
            BonusScaleCoef.Set(bonusScalesCoeff);

            // True when any of the three groups has entries; it drives the state, the texts and
            // the button label.
            var bonusScalesExists = PersonalRewards.Count > 0 || AllianceRewards.Count > 0 || JustAllianceRewards.Count > 0;
            _tournameQuestState = TournamentHelper.GetTournamentState(questState.StateId, bonusScalesExists);
            TournamentStateId.Set((int)_tournameQuestState);

            Text.Set(TournamentHelper.GetAutroTournamentText(bonusScalesExists, quest, tournament.AllianceUserPoints,
                                                             allianceBonusScales != null));
            // The second argument marks whether the rewards are multiplied, that is, whether the
            // coefficient exceeds 1.
            MultipierDescriptionText.Set(TournamentHelper.GetRewardMultiplierText(bonusScalesExists, bonusScalesCoeff > 1));
            ButtonText.Set(PvpQuestHelper.GetStartMissionButtonText(questState.StateId, bonusScalesExists));

            // Sharing is offered only when the feature is on, Facebook is connected and there are
            // personal rewards.
            SetFacebookSharingStatus(PersonalRewards.Count > 0);
        }

        /// <summary>
        /// True when the collection has items but GetSelectedReward returns null, meaning a choice
        /// is still pending.
        /// </summary>
        private static bool IsRewardExistance(Collection<TournamentTrophyGroupItemContext> collection)
        {
            return collection != null && collection.Count > 0 && TournamentRewardHelper.GetSelectedReward(collection) == null;
        }

        private void SetFacebookSharingStatus(bool personalRewardExistance)
        {
            FacebookSharing.Set(Model.AppModel.Settings.Features.FbSharingEnabled &&
                                AppViewModel.Facebook.IsConnected &&
                                personalRewardExistance);
        }

        public void OnClick()
        {
            if (_questStateRef.IsNull || _commandInProgress)
                return;

            List<int> rewardsIds = null;

            // In any other state rewardsIds stays null and the quest is closed without rewards.
            if (_tournameQuestState == PvpQuestState.Won)
            {
                var personalRewardExistance = PersonalRewards.Count > 0;
                var allianceRewardExistance = AllianceRewards.Count > 0;
                var personalReward = TournamentRewardHelper.GetSelectedReward(PersonalRewards);
                var allianceReward = TournamentRewardHelper.GetSelectedReward(AllianceRewards);

                // Stops with a message if a non-empty personal or alliance group has no selection.
                if ((personalRewardExistance && personalReward == null) || (allianceRewardExistance && allianceReward == null))
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-GlobalMission-bonusWasNotSelected"),
                                                        DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
                    return;
                }

                // Personal ids come first, then alliance ids: [3] and [7] give [3, 7].
                if (personalRewardExistance && allianceRewardExistance)
                    rewardsIds = personalReward.Concat(allianceReward).ToList();
                else if (personalRewardExistance)
                    rewardsIds = personalReward;
                else if (allianceRewardExistance)
                    rewardsIds = allianceReward;
            }

            var cmd = new CloseQuestCmd(_questStateRef, rewardsIds);

            cmd.IfStarting(c => _commandInProgress = true)
               .IfFinished(c => _commandInProgress = false)
               .IfOk(c =>
               {
                   // On success, closes forms synchronously before switching the main scene to the
                   // sector.
                   AppViewModel.Forms.CloseSync();
                   AppViewModel.MainScene.OpenSector();
               })
               .Execute();
        }

        public void Share()
        {
            AppModel.Social.Facebook.Share(ShareActionBuilder.Build(ShareActionBuilder.OGStoryType.PlaceInTournament, null));
        }
    }
}
