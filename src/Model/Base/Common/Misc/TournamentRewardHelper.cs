/*
 * Reshapes a BonusScale, which maps point thresholds to lists of alternative bonuses, into a
 * TournamentReward. In that reward, option k gathers the k-th bonus of every threshold as its
 * steps. The step lookups then find the step reached for a point total, and the trophy builders
 * cut each remaining step into its increment over the previous one. The list builders scale each
 * BonusScale by a coefficient and drop scales that give nothing to a completed quest. The selected
 * option ids are later merged back into a single QuestBonuses. Steps keep the order in which
 * bonusScale.Items yields its keys, and the lookups compare each step with its predecessor, so
 * they rely on that order being ascending points.
 */
using System.Collections.Generic;
using System.Linq;

using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.Tournaments;

using JetBrains.Annotations;

namespace Assets.Model.Base.Common.Misc
{
    public static class TournamentRewardHelper
    {
        /// <summary>
        /// A tab other than the two handled returns an empty string without going through the
        /// localizer.
        /// </summary>
        public static string GetCaption(TournamentRewardContext.Tab tab)
        {
            var caption = string.Empty;

            switch (tab)
            {
                case TournamentRewardContext.Tab.PersonalContribution:
                    caption = "form-globalEvent-personalReward-caption";
                    break;
                case TournamentRewardContext.Tab.AllianceContribution:
                    caption = "form-globalEvent-allianceReward-caption";
                    break;
            }
            return caption == string.Empty ? caption : Localizer.Instance.Localize(caption);
        }

        public static string GetDescription(TournamentRewardContext.Tab tab)
        {
            var description = string.Empty;

            switch (tab)
            {
                case TournamentRewardContext.Tab.PersonalContribution:
                    description = "form-tournament-personalReward-description";
                    break;
                case TournamentRewardContext.Tab.AllianceContribution:
                    description = "form-tournament-allianceReward-description";
                    break;
            }
            return description == string.Empty ? description : Localizer.Instance.Localize(description);
        }

        public static TournamentReward GetTournamentReward(BonusScale bonusScale)
        {
            if (bonusScale == null || bonusScale.Values == null) return null;

            var tournamentReward = new TournamentReward
            {
                OptionalItems = new List<TournamentReward.Item>(),
            };

            // Example: {100:[A0,A1], 300:[B0,B1]} gives OptionalItems[0].Steps = (100,A0),(300,B0)
            // and OptionalItems[1].Steps = (100,A1),(300,B1). An option index first seen at a
            // later key starts a new Item that has fewer steps.
            foreach (var item in bonusScale.Items)
            {
                var optionalBonuses = item.Value;
                for (var optionBonus = 0; optionBonus < optionalBonuses.Count; optionBonus++)
                {
                    List<TournamentReward.Item.Step> steps;
                    var optionalItems = tournamentReward.OptionalItems;
                    if (optionBonus < optionalItems.Count)
                    {
                        steps = optionalItems[optionBonus].Steps;
                    }
                    else
                    {
                        steps = new List<TournamentReward.Item.Step>();
                        tournamentReward.OptionalItems.Add(new TournamentReward.Item
                        {
                            Steps = steps,
                        });
                    }
                    steps.Add(new TournamentReward.Item.Step
                    {
                        Points = item.Key,
                        Reward = optionalBonuses[optionBonus],
                    });
                }
            }

            return tournamentReward;
        }

        /// <summary>
        /// stepIndex is the next step still to reach, or the last index once every step is reached.
        /// bonus is the reward of the last step reached, or null below the first step. Example with
        /// steps 100 and 300: 50 points gives null and 0, 150 gives the 100-step reward and 1, and
        /// 400 gives the 300-step reward and 1. With no steps the result is null and 0.
        /// </summary>
        public static void GetCurrentRewardItem([NotNull] TournamentReward.Item tournamentRewardItem,
            long currectCollectedPoints,
            out QuestBonuses bonus,
            out int stepIndex)
        {
            bonus = null;
            stepIndex = 0;

            if (tournamentRewardItem == null || tournamentRewardItem.Steps == null) return;

            for (var i = 0; i < tournamentRewardItem.Steps.Count; i++)
            {
                var step = tournamentRewardItem.Steps[i];
                var previousStep = i == 0 ? null : tournamentRewardItem.Steps[i - 1];

                if (currectCollectedPoints < step.Points && (previousStep == null ||
                    currectCollectedPoints >= previousStep.Points))
                {
                    bonus = previousStep == null ? null : previousStep.Reward;
                    stepIndex = i;
                    break;
                }
                // This is only reached on the last step when the points meet or pass it; earlier
                // steps continue.
                if (i != tournamentRewardItem.Steps.Count - 1 || currectCollectedPoints < step.Points) continue;
                bonus = step.Reward;
                stepIndex = i;
            }
        }

        /// <summary>
        /// Only the first option is checked. Every option is built from the same thresholds, so
        /// they share step points, though their rewards may differ in emptiness.
        /// </summary>
        public static bool CheckRewardExistance(TournamentReward tournamentReward, long currectCollectedPoints)
        {
            if (tournamentReward == null || tournamentReward.OptionalItems == null ||
                tournamentReward.OptionalItems.Count == 0) return false;

            return CheckRewardExistance(tournamentReward.OptionalItems[0], currectCollectedPoints);
        }

        public static bool CheckRewardExistance([NotNull] TournamentReward.Item tournamentRewardItem,
            long currectCollectedPoints)
        {
            if (tournamentRewardItem == null || tournamentRewardItem.Steps == null) return false;

            // True as soon as any step whose threshold has been reached carries a non-empty
            // reward.
            foreach (var step in tournamentRewardItem.Steps)
            {
                if (currectCollectedPoints >= step.Points && !step.Reward.IsEmpty()) return true;
            }

            return false;
        }

        public static bool RewardIsEmpty([NotNull] TournamentReward tournamentReward)
        {
            if (tournamentReward == null || tournamentReward.OptionalItems == null ||
                tournamentReward.OptionalItems.Count == 0) return true;

            foreach (var optionalItem in tournamentReward.OptionalItems)
            {
                foreach (var step in optionalItem.Steps)
                {
                    // Returns false as soon as any single step carries a reward; true only when all
                    // are empty.
                    if (!step.Reward.IsEmpty()) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A coefficient of 1 or below counts as no scaling, so this is true only if some entry
        /// exceeds 1.
        /// </summary>
        public static bool CheckBonusScaleCoefExistance(Quest quest)
        {
            if (quest == null || quest.TournamentPointsToBonusCoeff == null) return false;

            foreach (var pair in quest.TournamentPointsToBonusCoeff.Items)
            {
                if (pair.Value > 1d) return true;
            }
            return false;
        }

        /// <summary>
        /// The reward of the reached step is multiplied by the coefficient, and stepIndex comes
        /// from GetCurrentRewardItem.
        /// </summary>
        public static QuestBonuses GetCurrentQuestBonus(TournamentReward.Item tournamentRewardItem, double bonusScaleCoeff, long userCollectedPoints, out int stepIndex)
        {
            stepIndex = 0;

            if (tournamentRewardItem == null || tournamentRewardItem.Steps == null ||
                tournamentRewardItem.Steps.Count == 0) return null;

            QuestBonuses questBonus;
            GetCurrentRewardItem(tournamentRewardItem, userCollectedPoints, out questBonus, out stepIndex);

            // questBonus is null when points are below the first step, so null is returned then.
            return questBonus == null ? null : questBonus.Scale(bonusScaleCoeff);
        }

        public static TrophyItemContext GetCurrentGeneralInfoTrophy(TournamentReward.Item tournamentRewardItem, long userCollectedPoints, QuestBonuses bonuses)
        {
            if (tournamentRewardItem == null || tournamentRewardItem.Steps == null || tournamentRewardItem.Steps.Count == 0) return null;
            var hasBonuses = bonuses != null;

            // With no bonuses passed, the first step that has a reward supplies the trophy kind,
            // and its value is then zeroed.
            if (!hasBonuses)
            {
                var firstItem = tournamentRewardItem.Steps.FirstOrDefault(v => v.Reward != null);
                if (firstItem==null) return null;
                bonuses = firstItem.Reward;
            }

            var trophy = TrophiesHelper.GetTrophyItemContexts(bonuses).FirstOrDefault();

            if (trophy != null && !hasBonuses)
                trophy.Value.Set(0);

            return trophy;
        }

        /// <summary>
        /// Returns one entry per step from currentStepIndex onward, measured from the previous
        /// threshold. Example: steps 100 (A) and 300 (B), 150 points and current index 1 give
        /// collected 50, required 200 and reward B minus A. Steps whose increment is empty are left
        /// out. Point differences are cast to int.
        /// </summary>
        [CanBeNull]
        public static List<TournamentTrophyStepContext.Params> GetTrophyStepsParams(TournamentReward.Item tournamentRewardItem,
            long userCollectedPoints,
            int currentStepIndex, double bonusCoeff)
        {
            if (tournamentRewardItem == null || tournamentRewardItem.Steps == null ||
                currentStepIndex == tournamentRewardItem.Steps.Count + 1) return null;

            var stepList = new List<TournamentTrophyStepContext.Params>();

            for (var i = 0; i < tournamentRewardItem.Steps.Count; i++)
            {
                // Steps already passed are skipped, but prevStep still reads the step before, so
                // the first shown step is measured from the last threshold reached.
                if (i < currentStepIndex) continue;

                var currStep = tournamentRewardItem.Steps[i];
                var prevStep = i == 0 ? null : tournamentRewardItem.Steps[i - 1];

                var startPoints = prevStep == null ? 0 : prevStep.Points;
                
                var collectedPoints = userCollectedPoints - startPoints;
                var requiredPoints = currStep.Points - startPoints;

                var reward = prevStep == null ? currStep.Reward : currStep.Reward.Substract(prevStep.Reward);
            
                if (reward == null || reward.IsEmpty()) continue;
                
                var stepParams = new TournamentTrophyStepContext.Params
                {
                    Bonuses = reward,
                    CollectedPoints = (int)collectedPoints,
                    RequiredPoints = (int)requiredPoints,
                    BonusScaleCoef = bonusCoeff,
                    IsCurrentStep = (i == currentStepIndex),
                };

                stepList.Add(stepParams);
            }
            return stepList;
        }

        [CanBeNull]
        public static List<TournamentTrophyGroupItemContext.Params> GetTournamentTrophyParams(
            [CanBeNull] List<BonusScale> bonusScales, [CanBeNull] QuestState questState, double bonusScaleCoeff)
        {
            if (bonusScales == null || questState == null || questState.Completions == null ||
                questState.Completions[0].Tournament == null)
                return null;

            // Collected points are the user's own gathered points, and these decide whether a
            // completed quest keeps a scale.
            var questCompletionTournament = questState.Completions[0].Tournament;
            var userCollectedPoints = TournamentHelper.GetTotalCollectedUserPoints(QuestHelper.GetTournamentPointsGathered(questCompletionTournament.GatheredUserPoints));

            var paramsList = new List<TournamentTrophyGroupItemContext.Params>();
            foreach (var bonusScale in bonusScales)
            {
                var scale = bonusScale.ScaleBonuses(bonusScaleCoeff);
                var tournamentReward = GetTournamentReward(scale);
                // && binds tighter than ||: a scale is dropped when the quest is completed with
                // nothing earned, or when every step is empty.
                if (questState.StateId == QuestStateId.Completed && !CheckRewardExistance(tournamentReward, userCollectedPoints) || RewardIsEmpty(tournamentReward)) continue;

                var componentParams = new TournamentTrophyGroupItemContext.Params
                {
                    Reward = tournamentReward,
                    TournamentState = questState,
                    BonusScaleCoef = bonusScaleCoeff,
                };
                paramsList.Add(componentParams);
            }
            return paramsList;
        }

        /// <summary>
        /// Unlike GetTournamentTrophyParams, the coefficient here is derived from overall gathered
        /// points through the quest's coefficient table. The scaled BonusScale is returned, and
        /// scales with all steps empty are kept.
        /// </summary>
        [CanBeNull]
        public static List<BonusScale> GetTournamentBonusScale(UserReadContext user, QuestState questState)
        {
            if (questState == null || questState.Completions == null ||
                questState.Completions[0].Tournament == null) return null;

            var quest = user.Quests[questState.QuestId];
            if (quest == null) return null;

            var questCompletionTournament = questState.Completions[0].Tournament;
            var userCollectedPoints =
                TournamentHelper.GetTotalCollectedUserPoints(
                    QuestHelper.GetTournamentPointsGathered(questCompletionTournament.GatheredUserPoints));
            var pointToBonusCoeff = TournamentHelper.GetPointsToBonusCoeff(quest.TournamentPointsToBonusCoeff,
                QuestHelper.GetTournamentPointsGathered(questCompletionTournament.GatheredOverallPoints));

            var bonusScaleList = new List<BonusScale>();
            foreach (var bonusScale in quest.TournamentUserPointsBonuses)
            {
                var scale = bonusScale.ScaleBonuses(pointToBonusCoeff);
                var tournamentReward = GetTournamentReward(scale);
                if (questState.StateId == QuestStateId.Completed && !CheckRewardExistance(tournamentReward, userCollectedPoints)) continue;

                bonusScaleList.Add(scale);
            }

            return bonusScaleList;
        }

        /// <summary>
        /// A single entry without a BonusId makes the whole result null. Otherwise ids are kept
        /// once each, in first-seen order.
        /// </summary>
        public static List<int> GetSelectedReward(IEnumerable<TournamentTrophyGroupItemContext> bonuses)
        {
            var selectedIds = new List<int>();
            foreach (var bonus in bonuses)
            {
                if (bonus.BonusId == null) return null;
                if (!selectedIds.Contains(bonus.BonusId.Value))
                    selectedIds.Add(bonus.BonusId.Value);
            }
            return selectedIds;
        }

        /// <summary>
        /// True when the points reach the last step's threshold, and false for a null item or no
        /// steps.
        /// </summary>
        public static bool CheckAllStepsComplated(TournamentReward.Item steps, long currPoints)
        {
            if (steps == null) return false;
            var lastStep = steps.Steps.LastOrDefault();
            if (lastStep == null) return false;
            return currPoints >= lastStep.Points;
        }

        public static string GetStepText(int stepIndex, int maxStep, bool allStepsCompleted)
        {
            // stepIndex is zero-based and is shown one-based, so index 1 of 3 steps fills the
            // format with 2 and 3.
            return allStepsCompleted ? string.Empty : string.Format(Localizer.Instance.Localize("form-tournament-reward-currentStep"), stepIndex + 1, maxStep);
        }

        /// <summary>
        /// Scans every scale and every threshold, merging each optional bonus whose BonusesId is
        /// selected. An id present at several thresholds is merged once per occurrence. With no
        /// match the result is an empty QuestBonuses.
        /// </summary>
        public static QuestBonuses GetSelectedTournamentBonuses(List<BonusScale> bonuses, List<int> selectedIds)
        {
            if (bonuses == null || selectedIds == null) return null;

            var questBonuses = new QuestBonuses();
            foreach (var bonus in bonuses)
            {
                foreach (var optionalBonuses in bonus.Items)
                {
                    foreach (var optionalBonus in optionalBonuses.Value.Where(optionalBonus => selectedIds.Contains(optionalBonus.BonusesId)))
                    {
                        // Merge's return value is kept, and the accumulator is reassigned on every
                        // match.
                        questBonuses = questBonuses.Merge(optionalBonus);
                    }
                }
            }
            return questBonuses;
        }
    }
}
