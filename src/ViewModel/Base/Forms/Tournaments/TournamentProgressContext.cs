/*
 * Fills the tournament progress panel for one quest state, using the quest's first completion
 * entry as its tournament data. Set asks TournamentHelper for the multiplier scale and the
 * collected points, then fills the bar values, the range markers, the bonus coefficient, the
 * display state and its texts, and finally the alliance emblem. If an early check fails, Set
 * returns and the properties keep whatever they held before. OnOpenEmbassyForm is a separate
 * action that opens the Embassy form on its Alliances tab.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Forms.Embassy;
using Assets.ViewModel.Forms.Embassy.Emblem;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
    public class TournamentProgressContext : RefreshableContext, ISettableContext2<QuestState>
    {
        public readonly DoubleProperty TotalCollected = new DoubleProperty();
        public readonly DoubleProperty MaxPointsValue = new DoubleProperty();
        public readonly DoubleProperty ProgressValue = new DoubleProperty();
        public readonly DoubleProperty BonusScaleCoef = new DoubleProperty();
        public readonly StringProperty DescriptionText = new StringProperty();
        public readonly StringProperty AdditionalWarning = new StringProperty();
        public readonly IntProperty StateId = new IntProperty();
        public readonly BoolProperty MultiplierVisibility = new BoolProperty();
        public readonly AllianceEmblemContext AllianceEmblem = new AllianceEmblemContext();
        public readonly Collection<TournamentProgressItemContext> RangeItemsList = new Collection<TournamentProgressItemContext>();

        public void Set(UserReadContext user, QuestState questState)
        {
            // A null state, an unknown quest id, or tournament data that is missing all cause an
            // early return, and then no property is updated.
            if (questState == null)
                return;

            Quest quest = user.Quests[questState.QuestId];

            if (quest == null)
                return;

            if (questState.Completions == null || questState.Completions[0].Tournament == null)
                return;
            
            QuestCompletionTournament questData = questState.Completions[0].Tournament;

            Scale<long, double> multiplierContext;
            long collectedPoints;

            // The multiplier scale may come back null, and later steps handle that case in
            // different ways.
            TournamentHelper.GetMultiplierAndCollectedPoints(quest, questData, questState, out multiplierContext, out collectedPoints);

            SetMultiplierProgress(multiplierContext, collectedPoints);

            // The flag only records whether a scale exists; it does not compare the coefficient
            // with zero.
            bool isCoefPositive = multiplierContext != null;

            double bonusScaleCoef = TournamentHelper.GetPointsToBonusCoeff(multiplierContext, collectedPoints);
            BonusScaleCoef.Set(bonusScaleCoef);
            
            TournamentMultiplierDisplayState displayState = TournamentHelper.GetTournamentInfoDisplayState(user, quest, questState);
            StateId.Set((int) displayState);

            DescriptionText.Set(TournamentHelper.GetMultiplierProgressExplanationText(bonusScaleCoef, isCoefPositive, quest, questState, displayState));
            AdditionalWarning.Set(TournamentHelper.GetAdditionalUserWarningText(displayState));
            // The multiplier is shown only when a scale exists and the display state is not
            // NotInAlliance.
            MultiplierVisibility.Set(isCoefPositive && displayState != TournamentMultiplierDisplayState.NotInAlliance);
            SetAllianceAvatar(user);
        }

        /// <summary>
        /// Fills the progress bar and the range markers from the thresholds of the scale, which are
        /// its sorted keys. With a null scale the call returns, so these properties keep their
        /// previous values.
        /// </summary>
        private void SetMultiplierProgress(Scale<long, double> multilier, long collectedPoints)
        {
            if (multilier == null)
                return;

            SortedList<long, double> rangeMultipliers = multilier.Items;

            // SortedList keys are in ascending order, so the last key is the highest threshold,
            // and an empty scale gives 0. Example: for keys 100, 500 and 1000 with 1200 points
            // collected, both the maximum and the shown total are 1000.
            long finalRangePoints = rangeMultipliers.Count <= 0 ? 0 : rangeMultipliers.Keys[rangeMultipliers.Count - 1];
            long totalCollected = collectedPoints <= finalRangePoints? collectedPoints : finalRangePoints;

            TotalCollected.Set(totalCollected);
            MaxPointsValue.Set(finalRangePoints);

            var rangePoints = rangeMultipliers.Keys.ToList();
            // The progress value and the range items receive the raw collected points, not the
            // clamped total, so their results can differ from TotalCollected.
            ProgressValue.Set(GlobalEventsHelper.GetRangeProgressValue(rangePoints, collectedPoints));

            RangeItemsList.Set(TournamentHelper.GetProgressItemParamsList(rangeMultipliers, collectedPoints));
        }

        /// <summary>
        /// Sets the emblem only when the user has an alliance, the user note carries an alliance
        /// id, and that alliance note exists. Otherwise the emblem keeps its previous content.
        /// </summary>
        private void SetAllianceAvatar(UserReadContext user)
        {
            if (user.Alliance == null)
                return;

            UserNote userNote = AppModel.UserNotes[user.Id];
            if (userNote?.AllianceId == null)
                return;

            var allianceNote = AppModel.AllianceNotes[userNote.AllianceId.Value];
            if (allianceNote == null)
                return;

            var data = new AllianceEmblemData().Set(allianceNote.Logo, allianceNote.Id);
            AllianceEmblem.Set(data, allianceNote.Name);
        }

        public void OnOpenEmbassyForm()
        {
            AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State
            {
                TabToOpen = EmbassyContext.Tab.Alliances
            });
        }
    }
}
