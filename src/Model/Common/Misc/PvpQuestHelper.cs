/*
 * Turns a PvP quest's state and its PvP completion into what the quest form shows: the won, lost
 * or in-progress outcome, localized button, title and description texts, the time left, and
 * progress over a list of point steps (Bonuses), each step with its own reward. The step helpers
 * treat completion.Bonuses as thresholds in rising order of Points and compare them with
 * PointsGathered. They differ at the edges: GetCurrLvlId uses strict comparisons, while
 * GetPvpQuestReward and GetStepBonusState count equal points as reached. GetPvpQuestState reads
 * the first completion, and CheckIfPvpQuestCanBeShown tests that the event and its completion list
 * are non-null.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Forms.PVPQuest;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Assets.Model.Common.Misc
{
    public static class PvpQuestHelper
    {
        /// <summary>
        /// Outcome shown for a PvP quest, derived by GetPvpQuestState from the quest's state id and
        /// its points.
        /// </summary>
        public enum PvpQuestState
        {
            InProgress,
            Won,
            Lost,

        }

        /// <summary>
        /// Whether one step's point threshold has been met, as decided by GetStepBonusState.
        /// </summary>
        public enum StepBonusState
        {
            UnRiched,
            Riched,
        }

        public static PvpQuestState GetPvpQuestState(QuestState questState)
        {
            // Only the first completion is read; its PvP part holds the points gathered.
            var pvpCompletions = questState.Completions[0].PvP;
            bool userWon = pvpCompletions.PointsGathered > 0;
            // New and InProgress both count as in progress whatever the points, so a New quest
            // with 500 points is still InProgress.
            if ((questState.StateId == QuestStateId.InProgress) || (questState.StateId == QuestStateId.New))
            {
                return PvpQuestState.InProgress;
            }
            // Any other state id is Lost unless it is Completed with points above zero, so
            // Completed with 0 points gives Lost.
            return (questState.StateId == QuestStateId.Completed) && userWon ? PvpQuestState.Won : PvpQuestState.Lost;
        }

        public static string GetStartMissionButtonText(QuestStateId stateId, bool rewardExistance)
        {
            var buttonText = string.Empty;
            // Only New and Completed have a key; for any other state the key stays empty and is
            // still passed to Localize.
            switch (stateId)
            {
                case QuestStateId.New:
                    buttonText = "forms-GlobalMission-startGlobalMissionButton";
                    break;
                case QuestStateId.Completed:
                    // A completed quest offers claiming when a reward exists, and closing
                    // otherwise.
                    buttonText = rewardExistance ? "forms-questInfo-claimReward" : "forms-pvpQuest-closeQuest";
                    break;
            }

            return Localizer.Instance.Localize(buttonText);
        }

        public static TimeSpan? GetMissionTime(UserReadContext user)
        {
            // Null when the user has no PvP event or the event has no deadline; the lifted
            // subtraction below carries that null through.
            var deadline = user.GlobalEvents.PvP?.TimeDeadline;
            // The span is the deadline minus the user's normalized current time, so it turns
            // negative once the deadline has passed.
            TimeSpan? timeToComplete = (deadline != null ) ? (deadline - user.Normalization.Time) : null;
            return timeToComplete;
        }

        public static string GetPvpSecondButtonText(PvpQuestContext.Tab tab)
        {
            var buttonText = string.Empty;
            switch (tab)
            {
                case PvpQuestContext.Tab.PersonalInfo:
                    buttonText = "forms-pvpQuest-button-notes";
                    break;
                case PvpQuestContext.Tab.Ratings:
                    buttonText = "forms-GlobalMission-ratingsTab-showTopUsersInRating";
                    break;
            }
            return Localizer.Instance.Localize(buttonText);
        }

        /// <summary>
        /// Pairs with GetPvpSecondButtonText: the same tab chooses the first button's label,
        /// go-to-map on the personal tab and show-me on ratings.
        /// </summary>
        public static string GetPvpFirstButtonText(PvpQuestContext.Tab tab)
        {
            var buttonText = string.Empty;
            switch (tab)
            {
                case PvpQuestContext.Tab.PersonalInfo:
                    buttonText = "forms-pvpQuest-button-goToMap";
                    break;
                case PvpQuestContext.Tab.Ratings:
                    buttonText = "forms-GlobalMission-ratingsTab-showMeInRating";
                    break;
            }
            return Localizer.Instance.Localize(buttonText);
        }

        public static string GetDescriptionText(Quest mission, PvpQuestState state, long collectedPoints)
        {
            string text;
            // A quest still in progress shows its intro text; a finished one, won or lost, shows
            // its outro text.
            switch (state)
            {
                case PvpQuestState.InProgress:
                    text = mission.IntroText;
                    break;
                case PvpQuestState.Won:
                case PvpQuestState.Lost:
                    text = mission.OutroText;
                    break;
                default:
                    text = string.Empty;
                    break;
            }
            return text;
        }

        public static string GetTotalCollectedPointsText(QuestCompletionPvP completion)
        {
            // The gathered points are passed as the first format argument of the localized
            // template.
            return string.Format(Localizer.Instance.Localize("forms-PvpQuests-totalCollectedPoints"), completion.PointsGathered);
        }

        public static float GetCollectionProgressValue(QuestCompletionPvP completion)
        {
            // A null or empty Bonuses list gives a null last step, so the point count falls back
            // to 0.
            var lastStepBonus = completion.Bonuses?.LastOrDefault();
            var pointsCount = (completion.Bonuses == null || (lastStepBonus == null)) ? 0 : lastStepBonus.Points;
            // The last step's Points is the full scale: 150 points against a last step of 300
            // gives 0.5.
            var v = (float)completion.PointsGathered / pointsCount;
            // Values above 1 are clamped, so 450 points against 300 gives 1.
            return v > 1? 1: v;
        }

        public static int GetCurrLvlId(QuestCompletionPvP completion)
        {
            var size = completion.Bonuses.Count();
            // Returns the first index whose threshold is strictly passed and whose next threshold
            // is not yet reached. Points equal to a threshold match no step: 200 against
            // 100/200/300 fails every test and falls through to 0, the same value as the first
            // step.
            for(var i = 0; i < size; i++)
            {
                var nextIndex = i + 1;

                var lastStepIndex = size - 1;
                // The last step has no next threshold to check. With steps 100/200/300 and 350
                // points, step 2 is returned.
                if ((completion.PointsGathered > completion.Bonuses[i].Points) && ((i == lastStepIndex) || (completion.PointsGathered < completion.Bonuses[nextIndex].Points)))
                {
                    return i;
                }
            }
            // Also reached when the points do not exceed the first threshold or the list is empty.
            return 0;
        }

        public static string GetTitleText(PvpQuestState state, QuestStateId stateId, long collectedPoints)
        {
            string titleText;
            switch (state)
            {
                case PvpQuestState.InProgress:
                    // A New quest gets the new-quest title; one already in progress gets the
                    // ends-after timer title.
                    titleText = (stateId == QuestStateId.New) ? Localizer.Instance.Localize("forms-GlobalMission-TimerText-NewPvpQuest") : Localizer.Instance.Localize("forms-GlobalMission-TimerText-EndedAfter");
                    break;
                case PvpQuestState.Won:
                    titleText = Localizer.Instance.Localize("forms-GlobalMission-missionCompletedTitle");
                    break;
                case PvpQuestState.Lost:
                    titleText = Localizer.Instance.Localize("forms-GlobalMission-missionFailedTitle");
                    break;
                default:
                    titleText = string.Empty;
                    break;
            }
            return titleText;
        }

        /// <summary>
        /// Unlike GetCurrLvlId, the last step can match here. Points equal to a threshold match
        /// that step, so 200 against steps 100/200 returns the second step's bonuses.
        /// </summary>
        public static QuestBonuses GetPvpQuestReward(QuestCompletionPvP completion)
        {
            foreach (var item in completion.Bonuses.Select((x, i) => new { x, i }))
            {
                var nextIndex = item.i + 1;
                // Past the last step there is no next threshold, so the last step matches any
                // points at or above it.
                var nextPointValue = (nextIndex >= completion.Bonuses.Count() ) ? null : completion.Bonuses[nextIndex];

                if ((completion.PointsGathered >= item.x.Points ) && ((nextPointValue == null) || (completion.PointsGathered < nextPointValue.Points)))
                {
                    return item.x.Bonuses;
                }
            }

            // Points below the first threshold match no step: 50 against 100/200 gives null.
            return null;
        }

        public static StepBonusState GetStepBonusState(QuestCompletionPvP completion, int currStepIndex)
        {
            // An index past the end gives UnRiched rather than reading out of range; equal points
            // count as reached, so 200 against a 200 step is Riched.
            var checkStepSize = completion.Bonuses.Count() > currStepIndex;
            return (checkStepSize && (completion.Bonuses[currStepIndex].Points <= completion.PointsGathered)) ? StepBonusState.Riched : StepBonusState.UnRiched;
        }

        public static string GetUserPlaceInRating()
        {
            // The stored position is zero-based, so 0 becomes "1"; it is formatted with the
            // invariant culture.
            return (AppModel.Ratings.PvpRatingPosition + 1).ToString(CultureInfo.InvariantCulture);
        }

        public static bool CheckIfPvpQuestCanBeShown(UserReadContext user)
        {
            // GetPvpQuestState and the completion helpers read the event's Completions, so both
            // the event and that list are checked.
            return (user.GlobalEvents.PvP != null) && (user.GlobalEvents.PvP.Completions != null);
        }

        public static IEnumerable<PvpProgressItemContext.Params> GetProgressItemParamsList(QuestCompletionPvP completion)
        {
            var list = new List<PvpProgressItemContext.Params>();
            var lastStep = completion.Bonuses.Count() - 1;

            // A leading default item comes before the steps, so three bonus steps give four items.
            list.Add(new PvpProgressItemContext.Params());

            // Only the item for the final bonus is flagged as last; the leading item keeps its
            // default values.
            foreach (var item in completion.Bonuses.Select((value, i) => new { value, i }))
            {
                list.Add(new PvpProgressItemContext.Params()
                {
                    RangeValue = item.value.Points,
                    IsLastInList = item.i == lastStep
                });
            }
            return list;
        }
    }
}
