/*
 * Static helpers that turn a user's global mission data into the text, numbers and lists the
 * global mission screens show. Most methods read the mission through UserReadContext.GlobalEvents
 * or a QuestCompletionGlobalMission and pass resource keys to Localizer.Instance. Apart from the
 * league key table they hold no state. The bonus helpers form a chain: current or virtual bonus
 * lists are built from GlobalEvents, classified as regular or dynamic, then split into two
 * collections for display. Some methods, such as GetMissionTime, read the mission without a null
 * check, so a mission must exist before they are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Ratings;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.GlobalMission;
using Assets.ViewModel.Forms.Ratings;

namespace Assets.Model.Common.Misc
{
    public static class GlobalMissionHelper
    {

        /// <summary>
        /// Dynamic marks a slot that offers more than one bonus, or one flagged dynamic;
        /// GetBonusType applies the rule.
        /// </summary>
        public enum GlobalMissionBonusType
        {
            Regular = 0,
            Dynamic = 1
        }

        public enum GlobalMissionBonusExistanceType
        {
            Current = 0,
            Virtual = 1
        }

        /// <summary>
        /// Indexed by league id minus one: id 1 reads the first key and id 6 the last.
        /// GetLeagueIdInList does the mapping.
        /// </summary>
        public static string[] LeaguesNames = {
                                                          "forms-GlobalMission-sixLeague",
                                                          "forms-GlobalMission-fifthLeague",
                                                          "forms-GlobalMission-fourthLeague",
                                                          "forms-GlobalMission-thirdLeague",
                                                          "forms-GlobalMission-secondLeague",
                                                          "forms-GlobalMission-firstLeague"

                                                      };

        /// <summary>
        /// True only when both the mission and its completion list are present. GlobalEvents itself
        /// must be non-null here.
        /// </summary>
        public static bool CheckIfGlobalStateCanBeShown(UserReadContext user)
        {
            return user.GlobalEvents.GlobalMission != null && user.GlobalEvents.GlobalMission.Completions != null;
        }

        /// <summary>
        /// Picks the quest text for the outcome: the intro while running, the first outro on a win
        /// and the second outro on a loss. Any other state gives an empty string.
        /// </summary>
        public static string GetDescriptionText(Quest mission, GlobalMissionStateId state)
        {
            switch (state)
            {
                    case GlobalMissionStateId.InProgress:
                    return mission.IntroText;
                    case GlobalMissionStateId.Won:
                    return mission.OutroText;
                    case GlobalMissionStateId.Lost:
                    return mission.OutroText2;
            }
            return string.Empty;
        }

        /// <summary>
        /// Dropdown entries are zero-based and rating ids start at 1, so index 0 becomes id 1.
        /// </summary>
        public static int ConvertDropDownIndexIntoRatingId(int val)
        {
            return val + 1;
        }

        /// <summary>
        /// Any state other than the three handled returns an empty string without calling the
        /// localizer.
        /// </summary>
        public static string GetTitleText(GlobalMissionStateId state)
        {
            switch (state)
            {
                    case GlobalMissionStateId.InProgress:
                    return Localizer.Instance.Localize("forms-GlobalMission-TimerText-EndedAfter");
                    case GlobalMissionStateId.Won:
                    return Localizer.Instance.Localize("forms-GlobalMission-missionCompletedTitle");
                    case GlobalMissionStateId.Lost:
                    return Localizer.Instance.Localize("forms-GlobalMission-missionFailedTitle");
            }
            return string.Empty;
        }
        public static long? GetGlobalMissionUserContribution(UserReadContext user)
        {
            // Returns null when any link in the chain is missing or the completion list is empty,
            // so callers can tell "no data" apart from a zero contribution.
            if (user.GlobalEvents == null || user.GlobalEvents.GlobalMission == null || user.GlobalEvents.GlobalMission.Completions == null || !user.GlobalEvents.GlobalMission.Completions.AotAny())
            {
                return null;
            }

            // The checks above guarantee at least one completion exists.
            return user.GlobalEvents.GlobalMission.Completions[0].GlobalMission.BonusUserCurrent;
        }

        public static string GetTotalCollectedBonusText(QuestCompletionGlobalMission completion)
        {
            // Percent of the shared goal, rounded to two decimals: 250 of 1000 gives 25. Dividing
            // by a float keeps the ratio fractional even for whole-number totals.
            var percent = Math.Round((completion.BonusTotalCurrent / (float)completion.BonusTotalRequired) * 100, 2);
            return string.Format(Localizer.Instance.Localize("forms-GlobalMission-totalCollectedBonus"), completion.BonusTotalCurrent, completion.BonusTotalRequired,
                                 percent);
        }
        public static string GetPlayerBonusContributionText(QuestCompletionGlobalMission completion, Quest quest)
        {
            // Plain concatenation with no localized format: the number, one space, then the
            // quest's bonus name.
            return completion.BonusUserCurrent + " " + quest.GlobalMissionBonusName;
        }

        public static float GetCollectionProgressvalue(QuestCompletionGlobalMission completion)
        {
            // Fill fraction capped at 1 once the goal is passed: 1500 of 1000 gives 1.5, which is
            // clamped to 1. There is no lower clamp.
            var value = completion.BonusTotalCurrent / (float)completion.BonusTotalRequired;

            return value > 1 ? 1 : value;
        }
        public static TimeSpan? GetMissionTime(UserReadContext user)
        {
            var endTime = user.GlobalEvents.GlobalMission.TimeDeadline;
            // Null when the mission has no deadline. Otherwise it is the span from the user's
            // normalized time to the deadline, which is negative once the deadline has passed.
            return endTime.HasValue ? endTime - user.Normalization.Time : null;
        }

        public static int? GetLeagueIndex(QuestCompletionGlobalMission completion)
        {
            return completion.UserLeague;
        }

        public static bool CheckIfGlobalMissionIsNew(UserReadContext user)
        {
            // Only the New quest state counts. A missing mission gives false.
            return user.GlobalEvents.GlobalMission != null &&
                   user.GlobalEvents.GlobalMission.StateId == QuestStateId.New;
        }

        public static string GetFirstButtonText(GlobalMissionContext.Tab tab)
        {
            // Tabs other than the two handled leave the key empty, and that empty key is still
            // passed to the localizer.
            var key = string.Empty;
            switch (tab)
            {
                case GlobalMissionContext.Tab.PersonalInfo:
                    key = "forms-GlobalMission-descriptionButton";
                    break;
                case GlobalMissionContext.Tab.Ratings:
                    key = "forms-GlobalMission-ratingsTab-showMeInRating";
                    break;
            }

            return Localizer.Instance.Localize(key);
        }

        public static string GetSecondButtonText(GlobalMissionContext.Tab tab)
        {
            var key = string.Empty;
            switch (tab)
            {
                case GlobalMissionContext.Tab.PersonalInfo:
                    key = "forms-GlobalMission-radarButton";
                    break;
                case GlobalMissionContext.Tab.Ratings:
                    key = "forms-GlobalMission-ratingsTab-showTopUsersInRating";
                    break;
            }

            return Localizer.Instance.Localize(key);
        }

        public static string GetStartMissionButtonText(QuestStateId stateId)
        {
            // Only New and Completed have button keys. Other states pass an empty key to the
            // localizer.
            var key = string.Empty;

            switch (stateId)
            {
                    case QuestStateId.New:
                    key = "forms-GlobalMission-startGlobalMissionButton";
                    break;
                    case QuestStateId.Completed:
                    key = "forms-questInfo-claimReward";
                    break;
            }
            return Localizer.Instance.Localize(key);
        }

        public static string GetLeagueName(int leagueId)
        {
            // Out-of-range ids fall back to the first key instead of indexing past the table.
            var index = GetLeagueIdInList(leagueId);
            return Localizer.Instance.Localize(LeaguesNames[index]);
        }

        public static int GetLeagueIdInList(int leagueId)
        {
            // League ids are one-based, so id 3 gives index 2. Zero, negative ids and ids past the
            // six keys all clamp to index 0.
            var index = leagueId - 1;

            return index < 0 || index >= LeaguesNames.AotCount() ? 0 : index;
        }

        public static string GetPlaceUserInRating()
        {
            // The stored position is zero-based, so position 0 is shown as place 1. Invariant
            // culture keeps the digits the same in every locale.
            return (AppModel.Ratings.GlobalMissionRatingPosition + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public static List<RatingItemContext> GetRatingList(RatingTop ratingTop, int startIndex, RatingType ratingType)
        {
            var ratingItems = new List<RatingItemContext>();
            // A missing top list or item list yields an empty list, never null.
            if (ratingTop == null || ratingTop.Items == null)
            {
                return ratingItems;
            }
            // Items are ranked by points, highest first, and numbered before the first startIndex
            // entries are skipped, so with startIndex 10 the eleventh-best item gets position 11.
            foreach (var r in ratingTop.Items.OrderByDescending(r => r.Points).Select((value, index) => new { Index = index, Value = value }).Where(x => x.Index >= startIndex))
            {
                var item = new RatingItemContext();
                var position = r.Index + 1;
                item.Set(r.Value, position, ratingType);
                // The prize is chosen by the same one-based position that is displayed.
                item.SetPrize(position);
                ratingItems.Add(item);
            }
            return ratingItems;
        }

        public static GlobalMissionBonusType GetBonusType(SelectableBonusSlot bonusSlot)
        {
            // Dynamic when the slot offers more than one bonus or is flagged dynamic. One bonus
            // with IsDynamic false is Regular; two bonuses are Dynamic whatever the flag says.
            return (bonusSlot.Bonuses != null && bonusSlot.Bonuses.Count > 1) || bonusSlot.IsDynamic ? GlobalMissionBonusType.Dynamic : GlobalMissionBonusType.Regular;
        }

        public static GlobalMissionBonusType GetBonusType(List<VirtualBonus> virtualBonusList)
        {
            // Same rule without a flag: a null list, or a list of zero or one bonus, is Regular.
            return (virtualBonusList != null && virtualBonusList.Count > 1) ? GlobalMissionBonusType.Dynamic : GlobalMissionBonusType.Regular;
        }

        public static string GetBonusDiffToNearestReward(long diff, string bonusName)
        {
            // Puts a plus sign before the count and wraps the name in the inline markup shown,
            // giving for example +15 and then the tagged name.
            return string.Format("+{0} [D6BE92]{1}[-]", diff, bonusName);
        }

        public static List<GlobalMissionTrophyItemContext.CurrentBonusParams> GetCurrentBonusesList(UserReadContext user, QuestState questState, List<SelectableBonusSlot> selectableBonus, QuestCompletionGlobalMission completion)
        {
            // A null result from GetCurrentBonus is passed on as null, not as an empty list.
            var currentBonuses = user.GlobalEvents.GetCurrentBonus(selectableBonus, questState);
            if (currentBonuses == null)
            {
                return null;
            }

            // Each slot is paired with the same mission state taken from the completion.
            var bonuses = currentBonuses.Select(b => new GlobalMissionTrophyItemContext.CurrentBonusParams() { GlobalMissionState = completion.State , BonusSlot = b }).ToList();

            return bonuses;
        }
        public static List<GlobalMissionTrophyItemContext.VirtualBonusParams> GetVirtualBonusesList(UserReadContext user, QuestState questState, List<SelectableBonusSlot> selectableBonus, Quest quest)
        {
            var virtualBonuses = user.GlobalEvents.GetVirtualBonuses(selectableBonus, questState);
            if (virtualBonuses == null)
            {
                return null;
            }

            // Each virtual bonus list is paired with the quest it belongs to.
            var bonuses = virtualBonuses.Select( b => new GlobalMissionTrophyItemContext.VirtualBonusParams { VirtualBonusList = b, GlobalMission = quest }).ToList();

            return bonuses;
        }

        public static void DivideBonusesListInHalf(List<GlobalMissionTrophyItemContext.CurrentBonusParams> bonuses, out Collection<GlobalMissionTrophyItemContext> firstPart, out Collection<GlobalMissionTrophyItemContext> secondPart)
        {
            firstPart = new Collection<GlobalMissionTrophyItemContext>();
            secondPart = new Collection<GlobalMissionTrophyItemContext>();

            // Null input leaves both outputs as new empty collections, so the out parameters are
            // assigned on every path.
            if (bonuses == null)
            {
                return;
            }

            var bonueseCount = bonuses.AotCount();
            // The first part gets the floor of half the count and the second gets the rest. For
            // example, 5 bonuses split 2 and 3, 4 split 2 and 2, and a single bonus goes entirely
            // to the second part.
            var halfOfBonusesCount = Math.Floor((bonueseCount / 2f));

            firstPart.Set(bonuses.Where( (x , i) => i < halfOfBonusesCount));
            secondPart.Set(bonuses.Where( (x, i) => i >= halfOfBonusesCount));
        }

        public static void DivideBonusesListInHalf(List<GlobalMissionTrophyItemContext.VirtualBonusParams> bonuses, out Collection<GlobalMissionTrophyItemContext> firstPart, out Collection<GlobalMissionTrophyItemContext> secondPart)
        {
            firstPart = new Collection<GlobalMissionTrophyItemContext>();
            secondPart = new Collection<GlobalMissionTrophyItemContext>();

            if (bonuses == null)
            {
                return;
            }

            var bonueseCount = bonuses.AotCount();
            // Same split as the current-bonus overload: floor of half first, remainder second.
            var halfOfBonusesCount = Math.Floor((bonueseCount / 2f));

            firstPart.Set(bonuses.Where((x, i) => i < halfOfBonusesCount));
            secondPart.Set(bonuses.Where((x, i) => i >= halfOfBonusesCount));
        }

        public static int? GetTroopsGroupKindId(IList<TrophyItemContext> trophyList)
        {
            // Only the first trophy's troop kind is read. An empty list, or a first item without a
            // kind, gives null.
            if (trophyList != null && trophyList.AotAny() && trophyList[0].TroopKindId != null)
            {
                return trophyList[0].TroopKindId;
            }
            return null;
        }

        public static bool GetTroopsGroupFrameVisibility(IEnumerable<TrophyItemContext> trophyList)
        {
            // The group frame is shown only for two or more trophies.
            return trophyList != null && trophyList.AotCount() > 1;
        }

        public static bool CheckIfBonusCanBeSelected(GlobalMissionStateId stateId, GlobalMissionBonusType bonusType)
        {
            // Selection is allowed only after a won mission, and only for dynamic bonuses.
            return stateId == GlobalMissionStateId.Won &&
                   bonusType == GlobalMissionBonusType.Dynamic;
        }
    }
}
