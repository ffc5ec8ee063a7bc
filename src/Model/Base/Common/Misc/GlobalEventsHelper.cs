/*
 * Static helpers that turn a user's global-event state (global mission, PvP quest, treasure box or
 * gift discount, tournaments) into the values screens display: localized texts, icons, progress
 * fractions, remaining times, league names, rating rows and split bonus lists. Nearly every method
 * is a pure function of its arguments. The exceptions are the shared LeaguesNames table, used by
 * both league-name lookups, and the two rating-top checks, which read positions from
 * AppModel.Ratings and open message boxes through AppViewModel.Dialogs. Lists from
 * GetCurrentBonusesList and GetVirtualBonusesList are the input types that the matching
 * DivideBonusesListInHalf overloads split into two display collections.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Dependencies.Utility;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.GlobalMission;
using Assets.ViewModel.Base.Forms.Ratings;
using Assets.ViewModel.Base.Popups;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Forms.Ratings;
using Assets.Model.Gameplay.Ratings;

namespace Assets.Model.Base.Common.Misc
{
    /// <summary>
    /// LeaguesNames is ordered from the sixth-league key down to the first-league key.
    /// GetGlobalMissionLeagueIdInList treats league ids as 1-based, so league 1 maps to index 0.
    /// GetPvpLeagueIdInList uses the id itself as the index, so PvP league 0 maps to index 0. Both
    /// lookups fall back to index 0 for any id outside the table.
    /// </summary>
    public static class GlobalEventsHelper
    {
        //====NEW ARCHITECTURE HELP METHODS====
        public static string[] LeaguesNames = new[]
            {
                "forms-GlobalMission-sixLeague",
                "forms-GlobalMission-fifthLeague",
                "forms-GlobalMission-fourthLeague",
                "forms-GlobalMission-thirdLeague",
                "forms-GlobalMission-secondLeague",
                "forms-GlobalMission-firstLeague"
            };

        public static float GetCollectedPointsPercent(long collectedPoints, long requiredPoints)
        {
            // Both operands are cast to float so the result is a fraction rather than an integer
            // quotient; for example, 250 of 1000 gives 0.25. The value is not clamped, so
            // overshooting gives values above 1.
            return (float)collectedPoints / (float)requiredPoints;
        }

        public static RewardState GetRewardState(long collectedPoints, long requiredPoints)
        {
            // Reaching the requirement exactly already counts: 500 of 500 gives Received, 499 of
            // 500 gives Unreceived.
            return collectedPoints >= requiredPoints ?
                RewardState.Received : RewardState.Unreceived;
        }

        public static string GetCollectedPointsString(RewardState rewardState, long collectedPoints, long requiredPoints)
        {
            // The result depends on both the reward state and the collected amount.
            switch (rewardState)
            {
                case RewardState.Unreceived:
                    // An unreceived reward with some progress shows "collected/required" through
                    // NumbersFormatHelper, for example 120 of 500 formatted as both numbers with a
                    // slash. With zero progress, only the required amount is shown, as a plain
                    // invariant-culture number.
                    return collectedPoints > 0 ? string.Format("{0}/{1}",
                                                               NumbersFormatHelper.FormatNumber(collectedPoints),
                                                               NumbersFormatHelper.FormatNumber(requiredPoints))
                               : requiredPoints.ToString(CultureInfo.InvariantCulture);
                case RewardState.Received:
                    // Once received, only the requirement is shown, in the same raw invariant
                    // format as the zero-progress case.
                    return requiredPoints.ToString(CultureInfo.InvariantCulture);
                default:
                    return string.Empty;
            }
        }

        public static string GetGlobalMissionBonusIcon(UserReadContext user, QuestState questState)
        {
            if (questState == null)
            {
                return string.Empty;
            }
            // The quest is looked up by the state's QuestId, and a missing entry yields an empty
            // icon rather than a null.
            var mission = user.Quests[questState.QuestId];
            return mission == null ? string.Empty : mission.GlobalMissionBonusIconUrl;
        }

        /// <summary>
        /// A running PvP quest takes precedence over a PvP tournament. The result is null when
        /// there are no global events, or when neither the quest nor the tournament is present.
        /// </summary>
        public static Types? GetPvpTrophyType(UserReadContext user)
        {
            if (user.GlobalEvents == null)
            {
                return null;
            }
            if (user.GlobalEvents.PvP != null)
            {
                return Types.PvpPoints;
            }
            return TournamentHelper.GetTournament(user, TournamentStatsType.PvP) != null ? Types.TournamentPvpPoints : (Types?)null;
        }

        /// <summary>
        /// Mirrors GetPvpTrophyType for PvE. The global mission wins over a PvE tournament, and the
        /// result is null when neither exists.
        /// </summary>
        public static Types? GetPveTrophyType(UserReadContext user)
        {
            if (user.GlobalEvents == null)
            {
                return null;
            }
            if (user.GlobalEvents.GlobalMission != null)
            {
                return Types.GlobalQuestBonus;
            }
            return TournamentHelper.GetTournament(user, TournamentStatsType.PvE) != null
               ? Types.TournamentPvePoints : (Types?)null;
        }

        public static string GetGlobalEventIcon(UserReadContext user, QuestState questState)
        {
            if (questState == null)
            {
                return string.Empty;
            }
            var mission = user.Quests[questState.QuestId];
            return mission == null ? string.Empty : mission.IconUrl;
        }

        public static bool CheckIfGlobalStateCanBeShown(UserReadContext user)
        {
            // The state block needs both an active global mission and its completions list. A
            // mission without completions is treated as not showable.
            return user.GlobalEvents.GlobalMission != null && user.GlobalEvents.GlobalMission.Completions != null;
        }

        public static bool CheckIfTreasureBoxCanBeShown(UserReadContext user)
        {
            // Either event type is enough to show the box. GetTreasureBoxOrGiftDiscountTime
            // applies the same condition.
            return user.GlobalEvents.Treasure != null || user.GlobalEvents.GiftDiscount != null;
        }

        public static string GetDescriptionText(Quest mission, GlobalMissionStateId state)
        {
            // Each outcome picks its own quest text: intro while in progress, OutroText on a win,
            // OutroText2 on a loss. Any other state gives an empty string.
            switch (state)
            {
                case GlobalMissionStateId.InProgress:
                    return mission.IntroText;
                case GlobalMissionStateId.Won:
                    return mission.OutroText;
                case GlobalMissionStateId.Lost:
                    return mission.OutroText2;
                default:
                    return string.Empty;
            }
        }

        public static int ConvertDropDownIndexIntoRatingId(int val)
        {
            // Dropdown entries are 0-based while rating ids start at 1, so index 0 becomes rating
            // id 1.
            return val + 1;
        }

        public static string GetTitleText(GlobalMissionStateId state)
        {
            // The title follows the same three states as GetDescriptionText, but reads localized
            // keys instead of quest fields.
            switch (state)
            {
                case GlobalMissionStateId.InProgress:
                    return Localizer.Instance.Localize("forms-GlobalMission-TimerText-EndedAfter");
                case GlobalMissionStateId.Won:
                    return Localizer.Instance.Localize("forms-GlobalMission-missionCompletedTitle");
                case GlobalMissionStateId.Lost:
                    return Localizer.Instance.Localize("forms-GlobalMission-missionFailedTitle");
                default:
                    return string.Empty;
            }
        }

        public static long? GetGlobalMissionUserContribution(UserReadContext user)
        {
            // Every link of the chain is checked before indexing, so a user without events,
            // mission or completions yields null rather than a value of zero.
            if (user.GlobalEvents == null || user.GlobalEvents.GlobalMission == null ||
                user.GlobalEvents.GlobalMission.Completions == null || user.GlobalEvents.GlobalMission.Completions.Count == 0)
            {
                return null;
            }
            // Only the first completion is read.
            return user.GlobalEvents.GlobalMission.Completions[0].GlobalMission.BonusUserCurrent;
        }

        public static string GetTotalCollectedBonusText(QuestCompletionGlobalMission completion)
        {
            // Float division, then scaling to percent and rounding to two decimals: 1234 of 5000
            // gives 24.68. The raw current and required values and the percent are passed as
            // format arguments 0, 1 and 2 to the localized template.
            double percent = Math.Round(((float)completion.BonusTotalCurrent / completion.BonusTotalRequired * 100), 2);
            return string.Format(Localizer.Instance.Localize("forms-GlobalMission-totalCollectedBonus"),
                completion.BonusTotalCurrent, completion.BonusTotalRequired, percent);
        }

        public static string GetTotalCollectedBonusPercentText(QuestCompletionGlobalMission completion)
        {
            // Uses the same percent computation as GetTotalCollectedBonusText, but the localized
            // template receives only the percent as argument 0.
            double percent = Math.Round(((float)completion.BonusTotalCurrent / completion.BonusTotalRequired * 100), 2);
            return string.Format(Localizer.Instance.Localize("forms-GlobalMission-totalCollectedBonusPercent"), percent);
        }

        public static string GetPlayerBonusContributionText(QuestCompletionGlobalMission completion, Quest quest)
        {
            return string.Format("{0} {1}", completion.BonusUserCurrent, quest.GlobalMissionBonusName);
        }

        public static float GetCollectionProgressvalue(QuestCompletionGlobalMission completion)
        {
            // The fraction is capped at 1 so the bar never overfills; 6000 of 5000 gives 1. Values
            // below 1 pass through unchanged.
            float val = (float)completion.BonusTotalCurrent / completion.BonusTotalRequired;
            return val > 1 ? 1 : val;
        }

        public static TimeSpan? GetMissionTime(UserReadContext user)
        {
            if (user.GlobalEvents.GlobalMission == null)
            {
                return null;
            }
            // The remaining time is measured against user.Normalization.Time rather than the local
            // clock. A deadline that has already passed gives a negative TimeSpan, and a mission
            // without a deadline gives null.
            return user.GlobalEvents.GlobalMission.TimeDeadline == null ? (TimeSpan?)null : user.GlobalEvents.GlobalMission.TimeDeadline.Value - user.Normalization.Time;
        }

        public static TimeSpan? GetTreasureBoxOrGiftDiscountTime(UserReadContext user)
        {
            if (user.GlobalEvents.Treasure == null && user.GlobalEvents.GiftDiscount == null)
            {
                return null;
            }
            DateTime? timeDeadline = null;
            // Treasure takes precedence over the gift discount. If a treasure exists but has no
            // deadline, the result is null even when a gift discount with a deadline is present.
            if (user.GlobalEvents.Treasure != null)
            {
                timeDeadline = user.GlobalEvents.Treasure.TimeDeadline;
            }
            else if (user.GlobalEvents.GiftDiscount != null)
            {
                timeDeadline = user.GlobalEvents.GiftDiscount.TimeDeadline;
            }

            return timeDeadline == null ? (TimeSpan?)null : timeDeadline.Value - user.Normalization.Time;
        }

        public static int? GetLeagueIndex(QuestCompletionGlobalMission completion)
        {
            return completion.UserLeague;
        }

        public static bool CheckIfGlobalMissionIsNew(UserReadContext user)
        {
            // Both new-state checks return false when the event is absent rather than throwing on
            // the missing event.
            return user.GlobalEvents.GlobalMission != null && user.GlobalEvents.GlobalMission.StateId == QuestStateId.New;
        }

        public static bool CheckIfPvpQuestIsNew(UserReadContext user)
        {
            return user.GlobalEvents.PvP != null && user.GlobalEvents.PvP.StateId == QuestStateId.New;
        }

        public static string GetFirstButtonText(GlobalMissionContext.Tab tab)
        {
            var string_id = string.Empty;
            // Tabs other than PersonalInfo and Ratings leave the id empty, and that empty id is
            // still passed to the localizer.
            switch (tab)
            {
                case GlobalMissionContext.Tab.PersonalInfo:
                    string_id = "forms-GlobalMission-descriptionButton";
                    break;
                case GlobalMissionContext.Tab.Ratings:
                    string_id = "forms-GlobalMission-ratingsTab-showMeInRating";
                    break;
            }
            return Localizer.Instance.Localize(string_id);
        }

        public static string GetSecondButtonText(GlobalMissionContext.Tab tab)
        {
            var string_id = string.Empty;
            switch (tab)
            {
                case GlobalMissionContext.Tab.PersonalInfo:
                    string_id = "forms-GlobalMission-radarButton";
                    break;
                case GlobalMissionContext.Tab.Ratings:
                    string_id = "forms-GlobalMission-ratingsTab-showTopUsersInRating";
                    break;
            }
            return Localizer.Instance.Localize(string_id);
        }

        public static string GetBonusName(UserReadContext user, QuestState questState)
        {
            if (questState == null)
            {
                return string.Empty;
            }
            var id = questState.QuestId;
            // A missing quest entry gives an empty name. The lookup is done twice, once for the
            // null test and once for the read.
            return user.Quests[id] == null ? string.Empty : user.Quests[id].GlobalMissionBonusName;
        }

        public static string GetStartMissionButtonText(QuestStateId stateId, GlobalMissionStateId missionState)
        {
            var string_id = string.Empty;
            // A new quest shows the start key. A completed quest shows claim on a win and close on
            // a loss. A completed quest that is still InProgress, and any other quest state, keep
            // an empty id.
            switch (stateId)
            {
                case QuestStateId.New:
                    string_id = "forms-GlobalMission-startGlobalMissionButton";
                    break;
                case QuestStateId.Completed:
                    switch (missionState)
                    {
                        case GlobalMissionStateId.Won:
                            string_id = "forms-questInfo-claimReward";
                            break;
                        case GlobalMissionStateId.Lost:
                            string_id = "forms-pvpQuest-closeQuest";
                            break;
                    }
                    break;
            }
            return Localizer.Instance.Localize(string_id);
        }

        public static string GetGlobalMissionLeagueName(int leagueId)
        {
            var index = GetGlobalMissionLeagueIdInList(leagueId);
            return Localizer.Instance.Localize(LeaguesNames[index]);
        }

        public static string GetPvpLeagueName(int leagueId)
        {
            var index = GetPvpLeagueIdInList(leagueId);
            return Localizer.Instance.Localize(LeaguesNames[index]);
        }

        public static int GetGlobalMissionLeagueIdInList(int leagueId)
        {
            var index = leagueId - 1;
            // Converts a 1-based league id to a table index: 1 gives 0 and 6 gives 5. Both 0 and 7
            // fall back to 0.
            return index < 0 || index >= LeaguesNames.Length ? 0 : index;
        }

        public static int GetPvpLeagueIdInList(int leagueId)
        {
            // PvP league ids are already 0-based: 0 to 5 map to themselves, while -1 or 6 fall
            // back to 0.
            return leagueId < 0 || leagueId >= LeaguesNames.Length ? 0 : leagueId;
        }

        //Get checkpoints for IndexScale ----- *Index scale uses normalized values in the range [0..1]
        public static IList<long> GetChecpointsValues(IList<double> scaleIndexValues, int maxVal)
        {
            // A null scale gives a null result, not an empty list. Each normalized value is scaled
            // by maxVal and rounded with Math.Round's default midpoint-to-even rule: with maxVal
            // 1000, the values 0.25 and 0.5 become 250 and 500.
            if (scaleIndexValues == null)
            {
                return null;
            }

            var values = new List<long>();
            foreach (var val in scaleIndexValues)
            {
                var value = (int)Math.Round(maxVal * val);
                values.Add(value);
            }
            return values;
        }

        // Help methods for FloatMapScaleController ----- Use current values in checkpoints scale bounds
        public static double GetRangeProgressValue(List<long> values, long currVal)
        {
            // The bar is split into equal segments, one per checkpoint. Each fully passed segment
            // adds indexStep, and the segment containing currVal adds a proportional share. For
            // checkpoints [100, 300] and currVal 200, the list becomes [0, 100, 300] and the step
            // is 0.5. The first segment adds 0.5, and the second adds 0.5 × 100/200 = 0.25, giving
            // 0.75. At or beyond the last checkpoint, every entry adds a full step and the total
            // is capped at 1.
            var range = values.Count;
            double res = 0;
            if (range == 0)
            {
                return res;
            }

            var indexStep = 1f / range;
            // Inserting a leading 0 makes the first segment start at zero. This insert changes the
            // caller's list itself; the double overload passes a fresh list, so only direct
            // callers see the extra element.
            values.Insert(0, 0);
            var indexedValues = values.Select((value, index) => new gt<int, long>(index, value));
            foreach (var p in indexedValues)
            {
                // The p.Index != range test stops the lookup of values[p.Index + 1] from running
                // past the last checkpoint.
                if (currVal >= p.Value && p.Index != range && currVal < values[p.Index + 1])
                {
                    var lowerBound = values[p.Index + 1] - p.Value;
                    var increasingVal = currVal - p.Value;
                    var percent = (double)increasingVal / lowerBound;
                    res += percent * indexStep;
                    break;
                }
                res += indexStep;
            }
            return res > 1 ? 1 : res;
        }

        public static double GetRangeProgressValue(IList<double> values, double currVal)
        {
            // Each value is truncated to long before delegating, so fractional checkpoints such as
            // 99.9 become 99.
            return GetRangeProgressValue(values.Select(v => (long)v).ToList(), (long)currVal);
        }

        //GlobalMission
        public static string GetUserPlaceInRatingString(int placeInRating)
        {
            // Rating positions are 0-based, so position 0 is displayed as "1".
            return (placeInRating + 1).ToString(CultureInfo.InvariantCulture);
        }

        public static List<RatingItemContext> GetRatingList(RatingTop ratingTop, int startIndex, RatingType ratingType)
        {
            // A null rating top or null item list gives an empty list rather than null.
            var list = new List<RatingItemContext>();

            if (ratingTop == null || ratingTop.Items == null)
            {
                return list;
            }

            // Items are ranked by Points in descending order before skipping startIndex entries.
            // The place below adds startIndex back, so each returned item keeps its true
            // position in the full ranking.
            var items = ratingTop.Items.OrderByDescending(r => r.Points).
                    Where((value, index) => index >= startIndex).Select((value, index) => new gt<int, RatingItem>(index, value));
            foreach (var item in items)
            {
                var context = new RatingItemContext();
                // Index restarts at 0 after skipping, so adding startIndex restores the real rank:
                // with startIndex 10, the first returned item gets place 11.
                var place = startIndex + item.Index + 1;
                context.Set(item.Value, place, ratingType);
                list.Add(context);
            }
            return list;
        }

        public static int GetLeagueTopUsersAmount(RatingType ratingType)
        {
            // The number of prizes defines the size of the league top. A missing prize list counts
            // as 0, which puts every non-negative position outside the top.
            var prizes = AppModel.Ratings.GetPrizes(ratingType);
            return prizes == null ? 0 : prizes.Count;
        }

        public static bool CheckUserInRatingTopPosition(RatingType ratingType, int positionInRating)
        {
            var leagueTopUsersAmount = GetLeagueTopUsersAmount(ratingType);
            // The out-of-top test reads the stored global-mission position, not the
            // positionInRating argument, and runs first. With 10 prizes, position 12 shows the
            // out-of-top message. A negative position passes this test and reaches the
            // participation check below.
            if (AppModel.Ratings.GlobalMissionRatingPosition >= leagueTopUsersAmount)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userOutOfTop"),
                    DialogResult.Ok);
                return false;
            }

            // A non-negative position within the top returns true without any dialog. A negative
            // one shows the non-participation message and returns false.
            if (positionInRating >= 0)
            {
                return true;
            }

            AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userDoNotParticipateInBonusCollection"),
                    DialogResult.Ok);
            return false;
        }

        public static bool IsPvpQuestTopPosition(RatingType ratingType)
        {
            var leagueTopUsersAmount = GetLeagueTopUsersAmount(ratingType);
            // Uses the same two-step check as CheckUserInRatingTopPosition, but both steps read
            // the stored PvP rating position. With 10 prizes, position 3 returns true, 12 gives
            // the out-of-top message and -1 gives the non-participation message.
            if (AppModel.Ratings.PvpRatingPosition >= leagueTopUsersAmount)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userOutOfTop"),
                    DialogResult.Ok);
                return false;
            }

            if (AppModel.Ratings.PvpRatingPosition >= 0)
            {
                return true;
            }

            AppViewModel.Dialogs.OpenMessageBox(
                Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userDoNotParticipateInBonusCollection"),
                DialogResult.Ok);
            return false;
        }

        public static GlobalMissionBonusType GetBonusType(SelectableBonusSlot bonusSlot)
        {
            // Because && binds tighter than ||, a slot is Dynamic when it holds more than one
            // bonus or when it is flagged IsDynamic. A single-bonus slot that is not flagged is
            // Regular.
            return bonusSlot.Bonuses != null && bonusSlot.Bonuses.Count > 1 || bonusSlot.IsDynamic
                                     ? GlobalMissionBonusType.Dynamic : GlobalMissionBonusType.Regular;
        }

        public static GlobalMissionBonusType GetBonusType(List<VirtualBonus> virtualBonusList)
        {
            // Without a dynamic flag, only the list size decides: null, empty or single-bonus
            // lists are Regular.
            return virtualBonusList != null && virtualBonusList.Count > 1
                                     ? GlobalMissionBonusType.Dynamic : GlobalMissionBonusType.Regular;
        }

        public enum GlobalMissionBonusExistanceType
        {
            Current,
            Virtual
        }

        public enum GlobalMissionBonusType
        {
            Regular,
            Dynamic
        }

        public enum RewardState
        {
            Received,
            Unreceived
        }

        public static string GetBonusDiffToNearestReward(long diff, string bonusName)
        {
            // The diff gets a leading plus, and the bonus name is wrapped in the bracketed tag
            // pair: a diff of 150 and name X give "+150 [D6BE92]X[-]".
            return string.Format("+{0} [D6BE92]{1}[-]", diff, bonusName);
        }

        public static List<GlobalMissionTrophyItemContext.CurrentBonusParams> GetCurrentBonusesList(UserReadContext user, QuestState questState,
            QuestCompletionGlobalMission completion)
        {
            // Each current bonus slot is paired with the completion's state. A null slot source
            // gives null, not an empty list.
            var bonusSlots = user.GlobalEvents.GetCurrentBonus(questState);
            if (bonusSlots == null)
            {
                return null;
            }
            return bonusSlots.Select(b => new GlobalMissionTrophyItemContext.CurrentBonusParams { GlobalMissionState = completion.State, BonusSlot = b }).ToList();
        }

        public static List<GlobalMissionTrophyItemContext.VirtualBonusParams> GetVirtualBonusesList(UserReadContext user, QuestState questState, Quest quest)
        {
            // Each virtual bonus list is paired with the quest. As in GetCurrentBonusesList, a
            // null source passes through as null.
            var bonusSlots = user.GlobalEvents.GetVirtualBonuses(questState);
            if (bonusSlots == null)
            {
                return null;
            }
            return bonusSlots.Select(b => new GlobalMissionTrophyItemContext.VirtualBonusParams { VirtualBonusList = b, GlobalMission = quest }).ToList();
        }

        public static void DivideBonusesListInHalf(List<GlobalMissionTrophyItemContext.CurrentBonusParams> bonuses, out Collection<GlobalMissionTrophyItemContext> firstPart, out Collection<GlobalMissionTrophyItemContext> secondPart)
        {
            //Convert bonuses(CurrentBonusParams) list to Collection<GlobalMissionTrophyItemContext>
            firstPart = new Collection<GlobalMissionTrophyItemContext>();
            // Both outputs are created before the null check, so callers always receive two
            // collections, left empty when bonuses is null.
            secondPart = new Collection<GlobalMissionTrophyItemContext>();

            if (bonuses == null)
            {
                return;
            }

            var count = bonuses.Count;
            // The first part takes the floor of half the items, so any odd item goes to the second
            // part: 5 bonuses split into 2 and 3, and 1 bonus into 0 and 1.
            var halfOfBonusesCount = Math.Floor(count / 2f);
            firstPart.Set(bonuses.Where((x, i) => i < halfOfBonusesCount));
            secondPart.Set(bonuses.Where((x, i) => i >= halfOfBonusesCount));
        }

        public static void DivideBonusesListInHalf(List<GlobalMissionTrophyItemContext.VirtualBonusParams> bonuses, out Collection<GlobalMissionTrophyItemContext> firstPart, out Collection<GlobalMissionTrophyItemContext> secondPart)
        {
            //Convert bonuses(VirtualBonusParams) list to Collection<GlobalMissionTrophyItemContext>
            firstPart = new Collection<GlobalMissionTrophyItemContext>();
            // Uses the same split rule as the CurrentBonusParams overload: empty collections for
            // null input, and the larger half second.
            secondPart = new Collection<GlobalMissionTrophyItemContext>();

            if (bonuses == null)
            {
                return;
            }

            var count = bonuses.Count;
            var halfOfBonusesCount = Math.Floor(count / 2f);
            firstPart.Set(bonuses.Where((x, i) => i < halfOfBonusesCount));
            secondPart.Set(bonuses.Where((x, i) => i >= halfOfBonusesCount));
        }

        //====Bonus selection help methods
        public static int? GetTroopsGroupKindId(SmartIEnumerable<TrophyItemContext> trophyList)
        {
            // ForceIfNotCasted is called before IsNull, Count or the indexer are read. The group
            // kind comes only from the first trophy, and the result is null for a null or empty
            // list or a missing TroopKindId.
            trophyList.ForceIfNotCasted();
            return !trophyList.IsNull && trophyList.Count > 0 && trophyList[0].TroopKindId != null ?
                (int?)(int)trophyList[0].TroopKindId : null;
        }

        public static bool GetTroopsGroupFrameVisibility(SmartIEnumerable<TrophyItemContext> trophyList)
        {
            // The group frame appears only when the list holds two or more trophies.
            return !trophyList.IsNull && trophyList.Count > 1;
        }

        //Different help methods

        public static bool CheckIfBonusCanBeSelected(GlobalMissionStateId stateId, GlobalMissionBonusType bonusType)
        {
            // Selection is allowed only after a won mission with a Dynamic bonus. Regular bonuses
            // and every other state return false.
            return stateId == GlobalMissionStateId.Won && bonusType == GlobalMissionBonusType.Dynamic;
        }
    }
}
