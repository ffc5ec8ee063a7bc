/*
 * Derives the display state, texts and reward progress of a PvP quest from its quest state and PvP
 * completion. The completion's Bonuses list of steps drives progress, the current step, the reward
 * and the per-step items. The step lookups compare each step with the next, so they expect
 * thresholds in ascending order. GetProgressItemParamsList combines GetStepBonusState and
 * GetCurrLvlId into one parameter set per step. The text helpers map states or tabs to
 * localization keys and resolve them through the shared Localizer instance, while visibility and
 * remaining time read the user's global PvP event directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Forms.PVPQuest;

namespace Assets.Model.Base.Common.Misc
{
    #region PvpQuestHelper

    public static class PvpQuestHelper
    {
        /// <summary>
        /// Whether the gathered points have reached a step's threshold, as decided by
        /// GetStepBonusState.
        /// </summary>
        public enum StepBonusState
        {
            UnRiched,
            Riched
        }

        //------------------------------------------------

        public static PvpQuestState GetPvpQuestState(QuestState questState)
        {
            // This is read before the state checks, so the quest needs at least one completion
            // even while it is new or in progress.
            var pvpCompletion = questState.Completions[0].PvP;
            if (questState.StateId == QuestStateId.InProgress || questState.StateId == QuestStateId.New)
            {
                return PvpQuestState.InProgress;
            }

            // A completed quest with no points counts as lost, as does any state other than New,
            // InProgress and Completed.
            if (questState.StateId == QuestStateId.Completed && pvpCompletion.PointsGathered > 0)
            {
                return PvpQuestState.Won;
            }

            return PvpQuestState.Lost;
        }
        
        /// <summary>
        /// Only New and Completed pick a key; any other state passes the empty key to the
        /// localizer.
        /// </summary>
        public static string GetStartMissionButtonText(QuestStateId stateId, bool rewardExistance)
        {
            var locKey = string.Empty;
            switch (stateId)
            {
                case QuestStateId.New:
                    locKey = "forms-GlobalMission-startGlobalMissionButton";
                    break;
                case QuestStateId.Completed:
                    locKey = rewardExistance ? "forms-questInfo-claimReward" : "forms-pvpQuest-closeQuest";
                    break;
            }

            return Localizer.Instance.Localize(locKey);
        }

        /// <summary>
        /// Null when the user has no PvP event; otherwise the deadline minus the normalized current
        /// time.
        /// </summary>
        public static TimeSpan? GetMissionTime(UserReadContext user)
        {
            return user.GlobalEvents.PvP == null
                ? (TimeSpan?)null
                : user.GlobalEvents.PvP.TimeDeadline - user.Normalization.Time;
        }

        /// <summary>
        /// Picks the second button label per tab; any other tab passes an empty key to the
        /// localizer.
        /// </summary>
        public static string GetPvpSecondButtonText(PvpQuestContext.Tab tab)
        {
            var locKey = string.Empty;
            switch (tab)
            {
                case PvpQuestContext.Tab.PersonalInfo:
                    locKey = "forms-pvpQuest-button-notes";
                    break;
                case PvpQuestContext.Tab.Ratings:
                    locKey = "forms-GlobalMission-ratingsTab-showTopUsersInRating";
                    break;
            }

            return Localizer.Instance.Localize(locKey);
        }

        /// <summary>
        /// Picks the first button label per tab; as with the second button, any other tab localizes
        /// an empty key.
        /// </summary>
        public static string GetPvpFirstButtonText(PvpQuestContext.Tab tab)
        {
            var locKey = string.Empty;
            switch (tab)
            {
                case PvpQuestContext.Tab.PersonalInfo:
                    locKey = "forms-pvpQuest-button-goToMap";
                    break;
                case PvpQuestContext.Tab.Ratings:
                    locKey = "forms-GlobalMission-ratingsTab-showMeInRating";
                    break;
            }

            return Localizer.Instance.Localize(locKey);
        }

        /// <summary>
        /// Running quests show the intro text, and finished ones, won or lost, show the outro text.
        /// </summary>
        public static string GetDescriptionText(Quest mission, PvpQuestState state, long collectedPoints)
        {
            switch (state)
            {
                case PvpQuestState.InProgress:
                    return mission.IntroText;
                    
                case PvpQuestState.Won:
                case PvpQuestState.Lost:
                    return mission.OutroText;
            }

            return string.Empty;
        }

        public static string GetTotalCollectedPointsText(QuestCompletionPvP completion)
        {
            // The localized text is a format string whose first placeholder receives the gathered
            // points.
            return string.Format(Localizer.Instance.Localize("forms-PvpQuests-totalCollectedPoints"), completion.PointsGathered);
        }

        /// <summary>
        /// Returns the fraction of the final step's threshold reached, capped at 1; for example,
        /// 150 points against a last threshold of 200 gives 0.75. With no steps the divisor is 0,
        /// so positive points give infinity, which is capped to 1, and zero points give NaN.
        /// </summary>
        public static float GetCollectionProgressValue(QuestCompletionPvP completion)
        {
            var lastStepBonuses = completion.Bonuses == null ? null : completion.Bonuses.LastOrDefault();
            var completionBonuses = completion.Bonuses == null || lastStepBonuses == null ? 0 : lastStepBonuses.Points;
            var value = (float)completion.PointsGathered / (float)completionBonuses;
            return value > 1.0f ? 1.0f : value;
        }

        /// <summary>
        /// Finds the step whose threshold the points strictly exceed while staying strictly below
        /// the next threshold, and defaults to 0. With thresholds 0, 100 and 200, 150 gives 1 and
        /// 250 gives 2, while exactly 100 matches no step and so gives 0.
        /// </summary>
        public static int GetCurrLvlId(QuestCompletionPvP completion)
        {
            var count = completion.Bonuses.Count;
            for (var i = 0; i < count; i++)
            {
                var nextIndex = i + 1;
                var lastIndex = count - 1;

                if (completion.PointsGathered > completion.Bonuses[i].Points)
                {
                    // The last step has no next threshold to check, so a score above it selects
                    // the last step.
                    if (i == lastIndex || completion.PointsGathered < completion.Bonuses[nextIndex].Points)
                    {
                        return i;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// While in progress, a new quest gets its own timer title and a started one gets the
        /// ends-after title; won and lost quests get the completion and failure titles.
        /// </summary>
        public static string GetTitleText(PvpQuestState state, QuestStateId stateId, long collectedPoints)
        {
            switch (state)
            {
                case PvpQuestState.InProgress:
                    return
                        stateId == QuestStateId.New ? 
                            Localizer.Instance.Localize("forms-GlobalMission-TimerText-NewPvpQuest") : 
                            Localizer.Instance.Localize("forms-GlobalMission-TimerText-EndedAfter");

                case PvpQuestState.Won:
                    return Localizer.Instance.Localize("forms-GlobalMission-missionCompletedTitle");
                    
                case PvpQuestState.Lost:
                    return Localizer.Instance.Localize("forms-GlobalMission-missionFailedTitle");
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the rewards of the step whose threshold is reached (&gt;=) and whose next
        /// threshold is not, or null below the first threshold. With thresholds 0, 100 and 200,
        /// exactly 100 selects step 1, unlike GetCurrLvlId, which uses strict comparisons.
        /// </summary>
        public static QuestBonuses GetPvpQuestReward(QuestCompletionPvP completion)
        {
            var stepsBonuses =
                completion.Bonuses.Select((x, i) => new Tuple<StepBonuses, int>(x, i));
            foreach (var stepBonuses in stepsBonuses)
            {
                var nextIndex = stepBonuses.Item2 + 1;
                // The last step has no successor, so any score at or above its threshold keeps
                // that step.
                var nextBonus = nextIndex >= completion.Bonuses.Count ? null : completion.Bonuses[nextIndex];

                if (completion.PointsGathered >=
                    stepBonuses.Item1.Points)
                {
                    if (nextBonus == null || completion.PointsGathered < nextBonus.Points)
                    {
                        return stepBonuses.Item1.Bonuses;
                    }
                }
            }

            return null;
        }

        public static StepBonusState GetStepBonusState(QuestCompletionPvP completion, int currStepIndex)
        {
            // An index past the end is treated as unreached; otherwise the step is reached once
            // the gathered points equal or exceed its threshold.
            return currStepIndex >= completion.Bonuses.Count || completion.Bonuses[currStepIndex].Points >
                                  completion.PointsGathered
                ? StepBonusState.UnRiched
                : StepBonusState.Riched;
        }

        public static string GetUserPlaceInRating()
        {
            // The stored rating position is zero-based, so one is added for display.
            return 
                (AppModel.Ratings.PvpRatingPosition + 1).
                    ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The quest is shown while a PvP event with completions exists; once completed, it is
        /// shown only if some completion gathered points, which is close to the Won rule in
        /// GetPvpQuestState, though here any completion counts rather than only the first.
        /// </summary>
        public static bool CheckIfPvpQuestCanBeShown(UserReadContext user)
        {
            var isQuestExist =
                user.GlobalEvents.PvP != null && user.GlobalEvents.PvP.Completions != null;

            if (isQuestExist && user.GlobalEvents.PvP.StateId == QuestStateId.Completed)
            {
                return user.GlobalEvents.PvP.Completions.Any(completion => completion.PvP.PointsGathered > 0);
            }
            return isQuestExist;
        }

        /// <summary>
        /// Lazily yields one parameter set per step, so Bonuses is read only when enumeration
        /// starts, not at the call, and GetCurrLvlId is recomputed for every item.
        /// </summary>
        public static IEnumerable<PvpProgressItemContext.Params> GetProgressItemParamsList(QuestCompletionPvP completion)
        {
            var count = completion.Bonuses.Count;
            var lastItemIndex = count - 1;

            using (var enumerator = completion.Bonuses.Select((value, i) => new Tuple<StepBonuses, int>(value, i)).
                GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var stepBonus = enumerator.Current;
                    var currItemIndex = stepBonus.Item2;
                    // IsActive marks the current step but excludes step 0 while no points have
                    // been gathered, so an untouched quest shows no active step.
                    var progressItemParam = new PvpProgressItemContext.Params
                    {
                        StepBonusState = GetStepBonusState(completion, currItemIndex),
                        Reward = stepBonus.Item1.Bonuses,
                        ScoreToRecieve = stepBonus.Item1.Points,
                        CurrItemScore = completion.PointsGathered,
                        IsFirst = currItemIndex == 0,
                        IsLast = currItemIndex == lastItemIndex,
                        IsActive = GetCurrLvlId(completion) == currItemIndex && !(completion.PointsGathered == 0 && currItemIndex == 0),
                    };
                    
                    yield return progressItemParam;
                }
            }
        }
    }
    #endregion // PvpQuestHelper
}
