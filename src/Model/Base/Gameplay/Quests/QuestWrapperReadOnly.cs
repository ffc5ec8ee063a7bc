/*
 * Gives read-only access to one user's quest state. The constructor copies the user's opened quest
 * states into a dictionary keyed by quest id and then clears the original list, so every later
 * lookup reads that dictionary. Quest definitions sit in a second dictionary keyed by quest id,
 * which this class only reads. Query methods pair each opened state with its definition through
 * that id, then filter by category, deadline, completion state and device platform, and order by
 * quest weight. Other helpers pick typed completions, bonuses and a recommended quest, and
 * schedule local notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Utility;
using Assets.Model.Common.Events;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Quests
{
    /// <summary>
    ///     Обертки над заданиями
    /// </summary>
    public abstract class QuestWrapperReadOnly
    {
        /// <summary>
        /// Inclusive prototype id range checked by IsDynamicGift: 190000 and 199999 both count,
        /// 200000 does not.
        /// </summary>
        public const int GiftDynamicMinPrototypeId = 190000;
        public const int GiftDynamicMaxPrototypeId = 199999;

        /// <summary>
        /// Per-kind daily quest counters returned by GetDailyQuestCountByKind. Nothing in this
        /// class assigns them, so here they keep the int default of 0.
        /// </summary>
        protected int DailyQuestCount;
        protected int DailyQuestAllianceCount;
        protected int DailyQuestVipCount;

        /// <summary>
        /// Marked updatable in the constructor before it is changed. After construction, its
        /// OpenedStateById dictionary is the only store of opened states.
        /// </summary>
        protected UserQuestData QuestData;
        /// <summary>
        /// Quest definitions keyed by quest id. Most queries drop opened states whose quest id has
        /// no entry here, and the indexer returns null for such ids.
        /// </summary>
        protected Dictionary<int, Quest> Quests = new Dictionary<int, Quest>();
        /// <summary>
        /// Ids of quests whose states were removed. GetKnownQuestsIds treats them as known, just
        /// like opened ones.
        /// </summary>
        protected List<int> RemovedStates;
        protected UserWrapper User;

        /// <summary>
        /// The order matters: MustBeUpdatable runs before the dictionary is built, and the source
        /// list is cleared only after it is copied. ToDictionary throws ArgumentException if two
        /// opened states share a QuestId, and ArgumentNullException if OpenedStates is null.
        /// </summary>
        protected QuestWrapperReadOnly(User user, UserWrapper wrapper)
        {
            ClientStates = new List<QuestState>();
            StatesWithDeadline = new List<QuestState>();
            RemovedStates = new List<int>();
            User = wrapper;
            QuestData = user.GameData.QuestData.MustBeUpdatable();
            QuestData.OpenedStateById = QuestData.OpenedStates.ToDictionary(s => s.QuestId);
            // Clearing the list leaves OpenedStateById as the single copy of opened states, so two
            // collections cannot drift apart.
            QuestData.OpenedStates = null;
        }

        public IEnumerable<QuestState> OpenedStates
        {
            // A live view of the dictionary's values, not a snapshot. The lazy queries below read
            // it again each time they are enumerated, so a dictionary change during that
            // enumeration makes it throw.
            get { return QuestData.OpenedStateById.Values; }
        }

        public UserEvent StatesChanged = new UserEvent("QuestWrapper.QuestStatesChanged");
        public UserEvent AggressiveStatesChanged = new UserEvent("QuestWrapper.AggressiveStatesChanged");
        public UserEvent DiscountStatesChanged = new UserEvent("QuestWrapper.DiscountStatesChanged");
        public UserEvent DailyQuestsChanged = new UserEvent("QuestWrapper.DailyQuestsChanged");
        public UserEvent<QuestState> QuestStateChanged = new UserEvent<QuestState>("QuestWrapper.QuestStateChanged");

        public List<QuestState> ClientStates { get; protected set; }
        public List<QuestState> StatesWithDeadline { get; protected set; }

        public QuestState RaidStoryState { get; protected set; }
        public QuestState BraredexIdState { get; protected set; }
        public QuestState EnterWebVersionState { get; protected set; }
        public QuestState FacebookIdState { get; protected set; }
        public QuestState BindAccountState { get; protected set; }

        public UserQuestDataDaily DailyQuestData { get { return QuestData.DailyData; } }
        public UserQuestDataDiscount DiscountData { get { return QuestData.DiscountData; } }

        public IEnumerable<int> CompletedFluentQuests
        {
            // Callers get an empty sequence instead of null when the fluent data or its id list is
            // missing.
            get
            {
                if (QuestData.FluentData == null)
                    return Enumerable.Empty<int>();
                if (QuestData.FluentData.CompletedQuestIds == null)
                    return Enumerable.Empty<int>();
                return QuestData.FluentData.CompletedQuestIds;
            }
        }

        public bool HasCompletedAchievement(int typeId)
        {
            if (QuestData == null || QuestData.FluentData == null)
                return false;
            var completedIds = QuestData.FluentData.CompletedQuestIds;
            if (completedIds == null)
                return false;
            // Turns an achievement type id into a fluent quest id by subtracting 200000. For
            // example, typeId 200184 checks for 184 in the completed list.
            return completedIds.Contains(typeId - 200000);
        }

        /// <summary>
        /// GetByPrototype searches quest definitions, not opened states, so this is true for any
        /// defined quest with that prototype, opened or not.
        /// </summary>
        public bool HasOpenStateByPrototype(int prototypeId) { return GetByPrototype(prototypeId) != null; }
        public bool HasOpenState(int questId) { return QuestData.OpenedStateById.ContainsKey(questId); }

        public bool IsWizardCompleted(WizardKindId kindId)
        {
            if (QuestData.WizardData == null || QuestData.WizardData.CompletedWizards == null)
                return false;
            return QuestData.WizardData.CompletedWizards.Contains(kindId);
        }

        /// <summary>
        /// TryGetValue leaves the out variable null on a miss, so unknown ids give null rather than
        /// an exception.
        /// </summary>
        public Quest this[int questId] { get { Quest quest; Quests.TryGetValue(questId, out quest); return quest; } }
        
        public QuestState GetStateByPrototype(int id)
        {
            // Linear scan that returns the first match in dictionary enumeration order, which is
            // not a defined order when several states share a prototype.
            return OpenedStates.FirstOrDefault(q => q.PrototypeId == id);
        }

        public QuestState GetStateByQuestId(int id)
        {
            QuestState state;
            QuestData.OpenedStateById.TryGetValue(id, out state);
            return state;
        }

        public Quest GetByPrototype(int prototypeId)
        {
            // Linear scan over all definitions that returns the first quest with that prototype
            // id, or null.
            foreach (var quest in Quests.Values)
            {
                if (quest.PrototypeId == prototypeId)
                    return quest;
            }

            return null;
        }

        public QuestCompletion GetCompletion(QuestState state, Predicate<QuestCompletion> filter)
        {
            // The typed getters below all go through this. It returns the first completion, in
            // list order, that matches the filter, and null when the state is null or has no
            // completions.
            if (state == null || state.Completions == null || state.Completions.Count == 0)
                return null;
            var completion = state.Completions.Find(filter);
            if (completion == null)
                return null;
            return completion;
        }

        public QuestCompletionByBuilding GetCompletionByBuilding(QuestState questState)
        {
            // Prefers a building completion with nothing built yet and otherwise falls back to any
            // building completion. With completions [ByBuilding CountBuilt=2, ByBuilding
            // CountBuilt=0], the second one is returned.
            var completion = GetCompletion(questState, c => c.ByBuilding != null && c.ByBuilding.CountBuilt == 0);
            if (completion != null)
                return completion.ByBuilding;

            var anyCompletion = GetCompletion(questState, c => c.ByBuilding != null);
            if (anyCompletion != null)
                return anyCompletion.ByBuilding;

            return null;
        }

        public QuestCompletionByStats GetCompletionByStats(QuestState questState)
        {
            var completion = GetCompletion(questState, c => c.ByStats != null);
            return completion == null ? null : completion.ByStats;
        }

        public QuestCompletionByClient GetCompletionByClient(QuestState questState)
        {
            var completion = GetCompletion(questState, c => c.ByClient != null);
            return completion == null ? null : completion.ByClient;
        }

        public QuestCompletionByAbility GetCompletionByAbility(QuestState questState)
        {
            var completion = GetCompletion(questState, c => c.ByAbility != null);
            return completion == null ? null : completion.ByAbility;
        }

        public QuestCompletionDynamicMine GetCompletionByDynamicMine(QuestState questState)
        {
            var completion = GetCompletion(questState, c => c.DynamicMine != null);
            return completion == null ? null : completion.DynamicMine;
        }

        public QuestCompletionByTroops GetCompletionByTroops(QuestState questState)
        {
            var completion = GetCompletion(questState, c => c.ByTroops != null);
            return completion == null ? null : completion.ByTroops;
        }

        public QuestCompletionByTechnology GetCompletionByTechnology(QuestState questState)
        {
            var completion = GetCompletion(questState, c => c.ByTechnology != null);
            return completion == null ? null : completion.ByTechnology;
        }

        public QuestCompletionByDrawingOrTechnology GetCompletionByDrawingOrTechnology(QuestState questState)
        {
            var completion = GetCompletion(questState, c => c.ByDrawingOrTechnology != null);
            return completion == null ? null : completion.ByDrawingOrTechnology;
        }

        public QuestCompletionRaidLocation GetCompletionByRaidLocation(QuestState questState)
        {
            var completion = GetCompletion(questState, c => c.RaidLocation != null);
            return completion == null ? null : completion.RaidLocation;
        }

        public QuestCompletionByBattle GetCompletionByBattle(QuestState questState)
        {
            var completion = GetCompletion(questState, c => c.ByBattle != null);
            return completion == null ? null : completion.ByBattle;
        }

        public List<int> GetKnownQuestsIds()
        {
            // Keeps definitions that are either opened or removed. RemovedStates is a list, so
            // each check is a linear search.
            return Quests.Keys.Where(q => QuestData.OpenedStateById.ContainsKey(q) || RemovedStates.Contains(q)).ToList();
        }

        public UserPrize GetBonuses(Quest quest, QuestState state, List<int> selectableBonusesIds = null)
        {
            var slots = quest.SelectableBonuses;
            // The selection is used only if the id count equals the quest's slot count and every
            // quest slot holds at least one listed id. With two slots and ids [5, 9], where 5 is
            // in slot one and 9 in slot two, it is used; ids [5] fall back to fixed bonuses.
            var allSelectablesFound = selectableBonusesIds != null && slots != null &&
                                      selectableBonusesIds.Count ==
                                      quest.SelectableBonuses.Count &&
                                      slots.All(slot => slot.Bonuses.Any(item => selectableBonusesIds.Contains(item.BonusesId)));
            // The selected items are read from the state's slots, while the check above reads the
            // quest's slots. With no valid selection, the state's bonuses win over the quest's.
            var result = allSelectablesFound ? GetSelectedBonuses(state, selectableBonusesIds) : state.Bonuses ?? quest.Bonuses;
            return result;
        }

        public UserPrize GetEarnedBonuses(Quest quest, QuestState state, List<int> selectableBonusesIds = null)
        {
            var stateSlots = state.SelectableBonuses;
            // Unlike GetBonuses, this does not check the ids against the slots; any non-null id
            // list plus state slots leads to a selection.
            var isSelectableState = selectableBonusesIds != null && stateSlots != null;
            
            var result = isSelectableState ? GetSelectedBonuses(state, selectableBonusesIds) : state.Bonuses ?? quest.Bonuses;
            return result;
        }

        /// <summary>
        /// Each state slot gives at most one selected item. SingleOrDefault throws
        /// InvalidOperationException if two items in the same slot are both listed. Slots with no
        /// listed item are skipped, and the chosen items are merged into a new prize, which stays
        /// empty when any input is missing.
        /// </summary>
        private UserPrize GetSelectedBonuses(QuestState questState, List<int> selectableBonusesIds)
        {
            var result = new UserPrize();
            if (selectableBonusesIds == null || questState == null || questState.SelectableBonuses == null)
                return result;
            var selectedSlots = questState.SelectableBonuses
                                .Select(slot => slot.Bonuses.SingleOrDefault(item => selectableBonusesIds.Contains(item.BonusesId)))
                                .Where(slot => slot != null)
                                .ToList();
            foreach (var bonusItem in selectedSlots)
                result = result.Merge(bonusItem);
            return result;
        }

        public List<QuestState> GetFirstDepositStates()
        {
            var result = new List<QuestState>();
            // When aggressive packs are hidden, an active treasure or gift-discount global event
            // suppresses every first-deposit offer.
            if (AppModel.Settings.Features.HideAggressivePacks)
            {
                if (User.GlobalEvents.Treasure != null || User.GlobalEvents.GiftDiscount != null)
                    return result;
            }
            foreach (var state in OpenedStates)
            {
                // An expired offer is judged by the user's normalized time, not by server UTC as
                // in LeftTimeToDeadLine. A null deadline never expires.
                if (state.FirstDepositDeadline != null && state.FirstDepositDeadline < User.Normalization.Time) continue;
                var quest = this[state.QuestId];
                if (quest != null && quest.CategoryId == QuestCategoryId.FirstDeposit)
                    result.Add(state);
            }
            // Ascending by the weight of the first first-deposit completion, with 0 when there is
            // none. Weights 5, 0, 3 sort to 0, 3, 5. List.Sort is not stable, so equal weights may
            // come out in any order.
            result.Sort((a, b) =>
            {
                var faQuestCompletion = GetCompletion(a, c => c.ByFirstDeposit != null);
                var fbQuestCompletion = GetCompletion(b, c => c.ByFirstDeposit != null);
                var faWeight = faQuestCompletion != null ? faQuestCompletion.ByFirstDeposit.Weight : 0;
                var fbWeight = fbQuestCompletion != null ? fbQuestCompletion.ByFirstDeposit.Weight : 0;
                return faWeight.CompareTo(fbWeight);
            });
            return result;
        }

        /// <summary>
        /// Returns the first state after the lowest-weight one whose ShowOnLogin is set, otherwise
        /// the lowest-weight state, and null when the list is empty. For weights [1 no flag, 4
        /// flag, 7 flag] it returns the weight-4 state.
        /// </summary>
        public QuestState GetFirstDepositState()
        {
            QuestState result = null;
            foreach (var deposit in GetFirstDepositStates())
            {
                if (result == null)
                    result = deposit;
                else
                {
                    var depositQuest = GetCompletion(deposit, c => c.ByFirstDeposit != null);
                    if (depositQuest != null && depositQuest.ByFirstDeposit.ShowOnLogin)
                        return deposit;
                }
            }
            return result;
        }

        public QuestState GetRaidLocactionState()
        {
            // Finds the first open state of a known, platform-compatible quest with a
            // raid-location completion that has neither a step nor a story set.
            return OpenedStates.FirstOrDefault(state =>
            {
                if (state.StateId == QuestStateId.Completed || state.Completions == null)
                    return false;
                Quest quest;
                if (!Quests.TryGetValue(state.QuestId, out quest) || !IsQuestCompatibleWithPlatform(quest))
                    return false;
                foreach (var completion in state.Completions)
                {
                    if (completion.RaidLocation != null)
                    {
                        if (completion.RaidLocation.StepId == null && completion.RaidLocation.StoryId == null)
                            return true;
                    }
                }
                return false;
            });
        }

        public List<QuestState> GetGiftStates()
        {
            var giftStates = new List<QuestState>();
            foreach (var questState in OpenedStates)
            {
                var questId = questState.QuestId;
                Quest quest;
                if (!Quests.TryGetValue(questId, out quest))
                    continue;

                var leftTime = LeftTimeToDeadLine(questState);
                // Only global-event gifts with a deadline qualify, and only while the time left is
                // strictly positive; an exactly expired gift is left out.
                if (quest.CategoryId == QuestCategoryId.GlobalEventGift && leftTime.HasValue)
                {
                    if (leftTime.Value.TotalSeconds > 0)
                        giftStates.Add(questState);
                }
            }
            return giftStates;
        }

        /// <summary>
        /// Null when there is no deadline, and negative once the deadline has passed, measured
        /// against server UTC time.
        /// </summary>
        public TimeSpan? LeftTimeToDeadLine(QuestState questState)
        {
            if (!questState.TimeDeadline.HasValue)
                return null;
            return questState.TimeDeadline.Value - AppModel.ServerTime.UtcNow;
        }

        /// <summary>
        /// A Completed state counts as successful only when its completions are satisfied; IsFailed
        /// covers the Completed states where they are not.
        /// </summary>
        public bool IsCompleted(QuestState state)
        {
            if (state.StateId != QuestStateId.Completed)
                return false;
            return IsCompletionsCompleted(state);
        }

        public bool IsFailed(QuestState state)
        {
            if (state.StateId != QuestStateId.Completed)
                return false;
            if (SocialClientQuests.Contains(state.PrototypeId))
                return false;
            return !IsCompletionsCompleted(state);
        }

        /// <summary>
        /// Prototype ids that GetRecommendedQuest never chooses.
        /// </summary>
        private static readonly int[] NotRecommendedPrototypes = new[]
        {
            215001, 215000, 200184,
            80393, 80394,
            70756,
            70712, 70713, 70714, 70715
        };

        /// <summary>
        /// Prototype ids that IsVariaCategory matches. GetVariaQuests returns them and
        /// GetTemporaryQuests leaves them out.
        /// </summary>
        private static readonly int[] VariaQuestsPrototypes = new[]
        {
            215001, 215000, 215002,
            80393, 80394,
            70756,
            220001, 220000,
            216000, 216001, 216002, 216003, 215003,
            70712, 70713, 70714, 70715,
            216100, 200113, 216101, 200114, 216102, 200124, 216103, 216104
        };

        /// <summary>
        /// Categories left out of the recommended, completed and temporary quest lists.
        /// </summary>
        private static readonly QuestCategoryId[] IgnoredCategories = new[]
        {
            QuestCategoryId.Daily,
            QuestCategoryId.FirstDeposit,
            QuestCategoryId.GlobalMission,
            QuestCategoryId.PvP,
            QuestCategoryId.Tournament,
            QuestCategoryId.GiftBoxes,
            QuestCategoryId.Treasure,
            QuestCategoryId.GiftDiscount,
            QuestCategoryId.GlobalEventGift,
            QuestCategoryId.DynamicMine
        };

        private static readonly int[] SocialClientQuests = new int[0];

        private bool IsCompletionsCompleted(QuestState state)
        {
            var quest = this[state.QuestId];
            var hasBuildingCompletion = state.Completions != null && state.Completions.Exists(c => c.ByBuilding != null);
            // PvP and dynamic-mine quests always count as completed, whatever their completion
            // states are.
            if (quest.CategoryId == QuestCategoryId.PvP || quest.CategoryId == QuestCategoryId.DynamicMine)
                return true;
            if (hasBuildingCompletion && quest.CategoryId == QuestCategoryId.Features)
            {
                foreach (var completion in state.Completions)
                {
                    if (completion.StateId == QuestCompletionStateId.Completed)
                        return true;
                }
            }
            else
            {
                // Every completion must be Completed, except daily ones, which are ignored. A null
                // completion list counts as completed.
                foreach (var completion in state.Completions ?? Enumerable.Empty<QuestCompletion>())
                {
                    if (completion.StateId != QuestCompletionStateId.Completed && completion.Daily == null)
                        return false;
                }
            }
            return true;
        }

        public void ScheduleQuestNotification()
        {
            // The refresh reminder is scheduled only if the last refresh fell on today's server
            // UTC date and refreshes are left. A last refresh at 10:00 with a 4-hour delay
            // schedules it for 14:00.
            if (QuestData.DailyData != null)
            {
                var lastRefreshTime = QuestData.DailyData.LastRefreshTime;
                var isToday = AppModel.ServerTime.UtcNow.Date == lastRefreshTime.Date;
                var refreshDelayHours = StaticData.Current.DailyQuestData.RefreshDelayHours;
                var dailyQuestMaxRefreshesPerDay = StaticData.Current.DailyQuestData.RefreshesNumberPerDay;
                if (isToday && QuestData.DailyData.RefreshesNumber < dailyQuestMaxRefreshesPerDay)
                    AppModel.LocalNotifications.ScheduleDailyQuestsRefresh(lastRefreshTime + TimeSpan.FromHours(refreshDelayHours));
            }
            // Only first-deposit states with a deadline get an expiry notification; the other
            // states in StatesWithDeadline are skipped.
            foreach (var state in StatesWithDeadline)
            {
                var quest = this[state.QuestId];
                if (quest.CategoryId == QuestCategoryId.FirstDeposit)
                {
                    if (state.TimeDeadline != null)
                        AppModel.LocalNotifications.ScheduleAggressivePackExpired(state.TimeDeadline.Value);
                }
            }
        }

        public DateTime GetNextDailyQuestsTime()
        {
            var currentNormalizedTime = User.Normalization.Time;
            var staticDailyQuestData = StaticData.Current.DailyQuestData;
            // Next refresh is the last refresh plus the delay. The result is midnight after the
            // current normalized date if today's refresh limit is used up or that time has already
            // passed. Example: last refresh 09:00, 6-hour delay, 1 of 3 refreshes used, now 12:00,
            // gives 15:00; at 16:00 it gives the next day's 00:00.
            var nextRefreshTime = DailyQuestData.LastRefreshTime.AddHours(staticDailyQuestData.RefreshDelayHours);
            var canRefresh = DailyQuestData.RefreshesNumber >= staticDailyQuestData.RefreshesNumberPerDay
                             || currentNormalizedTime > nextRefreshTime;
            return !canRefresh ? nextRefreshTime : currentNormalizedTime.Date.AddDays(1);
        }

        public bool IsDailyState(QuestState state)
        {
            var quest = this[state.QuestId];
            if (quest == null)
                return false;
            return quest.CategoryId == QuestCategoryId.Daily;
        }

        public bool IsDailyVipState(QuestState state)
        {
            var quest = this[state.QuestId];
            if (quest == null)
                return false;
            return quest.CategoryId == QuestCategoryId.Daily && quest.DailyQuestKind.HasValue &&
                   quest.DailyQuestKind.Value == DailyQuestKind.Vip;
        }

        public bool IsDailyAllianceState(QuestState state)
        {
            var quest = this[state.QuestId];
            if (quest == null)
                return false;
            return quest.CategoryId == QuestCategoryId.Daily && quest.DailyQuestKind.HasValue &&
                   quest.DailyQuestKind.Value == DailyQuestKind.Alliance;
        }

        public bool IsDynamicGift(QuestState state)
        {
            return state.PrototypeId >= GiftDynamicMinPrototypeId && state.PrototypeId <= GiftDynamicMaxPrototypeId;
        }

        /// <summary>
        /// HideOnClient is a set of platform bits, and a quest is hidden when any of them match the
        /// current platform. Every device that is not iOS is treated as Android. HideOnClient = Ios
        /// on an iOS device gives false.
        /// </summary>
        protected bool IsQuestCompatibleWithPlatform(Quest quest)
        {
            if (quest.HideOnClient == null)
                return true;
            var platform = AppModel.Settings.Device.DeviceType == DeviceOSId.iOs
                ? QuestPlatformId.Ios
                : QuestPlatformId.Android;
            var notCompatible = (quest.HideOnClient & platform) > 0;
            if (notCompatible)
                return false;
            return true;
        }

        public int GetDailyQuestCountByKind(DailyQuestKind kind)
        {
            switch (kind)
            {
                case DailyQuestKind.Alliance:
                    return DailyQuestAllianceCount;
                case DailyQuestKind.Vip:
                    return DailyQuestVipCount;
                // Any kind other than Alliance or Vip falls through to the general daily count.
                default:
                    return DailyQuestCount;
            }
        }

        public QuestState GetRecommendedQuest()
        {
            // The first non-completed state is a fallback that is returned if no state passes the
            // filters below, even when it fails them itself. Null only when every opened state is
            // Completed.
            var recommendedQuest = QuestData.OpenedStateById.Values.FirstOrDefault(quest => quest.StateId != QuestStateId.Completed);
            if (recommendedQuest == null)
                return null;
            var recommendedWeight = int.MaxValue;
            foreach (var item in QuestData.OpenedStateById.Values)
            {
                var currQuest = this[item.QuestId];
                // Skips strictly heavier quests, so among equal weights the one enumerated last
                // wins, and the lowest weight wins overall. It also skips completed, timed,
                // ignored-category, not-recommended and platform-hidden states.
                if (currQuest == null || currQuest.Weight > recommendedWeight || item.StateId == QuestStateId.Completed ||
                    item.TimeDeadline != null ||
                    IgnoredCategories.Contains(currQuest.CategoryId) || NotRecommendedPrototypes.Contains(item.PrototypeId) ||
                    !IsQuestCompatibleWithPlatform(currQuest))
                    continue;

                // Only the first building completion is checked. A state whose target is the
                // industrial radar at level 3 or higher is never recommended.
                var completion = item.Completions != null && item.Completions.Count > 0
                    ? item.Completions.Find(c => c.ByBuilding != null)
                    : null;

                if (completion != null && completion.ByBuilding != null && completion.ByBuilding.SotId == BuildingTypeId.BuildingIdIndustrialRadar && completion.ByBuilding.Level >= 3)
                    continue;

                recommendedQuest = item;
                recommendedWeight = currQuest.Weight;
            }
            return recommendedQuest;
        }

        public IEnumerable<QuestState> GetCompletedQuests()
        {
            // Lazy: it is evaluated again on each enumeration, and unknown quest ids are dropped.
            return OpenedStates.Where(state => state.StateId == QuestStateId.Completed &&
                                               Quests.TryGetValue(state.QuestId, out var quest) &&
                                               !IgnoredCategories.Contains(quest.CategoryId));
        }

        public IEnumerable<QuestState> GetTemporaryQuests(bool considerCompleted)
        {
            // Keeps only states that have a deadline. Completed ones count only with
            // considerCompleted; unknown, varia, ignored-category and platform-hidden ones are
            // removed.
            return OpenedStates.Where(state =>
            {
                if (state.TimeDeadline == null)
                    return false;
                if (!considerCompleted && state.StateId == QuestStateId.Completed)
                    return false;
                if (!Quests.TryGetValue(state.QuestId, out var quest))
                    return false;
                if (IsVariaCategory(state))
                    return false;
                return !IgnoredCategories.Contains(quest.CategoryId) && IsQuestCompatibleWithPlatform(quest);
            });
        }


        public IEnumerable<QuestState> GetTutorialQuests()
        {
            // These thin wrappers inherit GetQuests' rules: no deadline, no Completed state,
            // platform-compatible, and ordered by weight.
            return GetQuests(QuestCategoryId.Tutorial);
        }

        public IEnumerable<QuestState> GetConstructionQuests()
        {
            return GetQuests(QuestCategoryId.Construction);
        }

        public IEnumerable<QuestState> GetResearchQuests()
        {
            return GetQuests(QuestCategoryId.Research);
        }

        public IEnumerable<QuestState> GetAbilityQuests()
        {
            return GetQuests(QuestCategoryId.DragonAbilityResearch);
        }

        public IEnumerable<QuestState> GetDynamicMineQuests(bool needCompletedState)
        {
            // With needCompletedState true, Completed states are included as well.
            return GetQuests(QuestCategoryId.DynamicMine, needCompletedState);
        }

        public IEnumerable<QuestState> GetOpenedStoryQuests()
        {
            // Keeps raid-story states with at least one raid-location completion, ordered by
            // weight as GetQuests returns them.
            return GetQuests(QuestCategoryId.RaidStory)
                .Where(state => state.Completions.Any(completion => completion.RaidLocation != null));
        }

        private QuestState GetMilitaryQuestByStats(List<QuestState> militaryQuests, StatsTypeId startsTypeId)
        {
            // The list arrives ordered by weight, so this finds the lightest state whose first
            // stats completion has the given type.
            return militaryQuests.Find(q => CheckAchievementType(q, startsTypeId));
        }

        
        
        public List<QuestState> GetSortedMilitaryQuests()
        {
            // Dropping states without completions lets the Completions[0] reads below run without
            // a null check.
            var militaryQuests = GetQuests(QuestCategoryId.Military).Where(q => q.Completions != null)
                .ToList();
            var storyQuests = AppModel.Settings.Features.StoryRaidsEnabled ? GetOpenedStoryQuests() : null;
            var raidQuest = GetQuests(QuestCategoryId.Raid).FirstOrDefault();
            // Main unit quest: the lightest military state whose first completion trains troops.
            // Only the first completion is looked at.
            var unitMainQuest = militaryQuests.Where(q => q.Completions[0].ByTroops != null).OrderBy(q => this[q.QuestId].Weight)
                .FirstOrDefault();
            // Up to two more unit quests follow when there is a main one, and at most one when
            // there is not.
            var unitMainQuestTakeCount = unitMainQuest != null ? 2 : 1;
            // Extra unit quests need weight above 2 and a troop type other than the main quest's.
            // The query is lazy and runs during AddRange.
            var otherUnitQuests = militaryQuests.Where(q => q.Completions[0].ByTroops != null && this[q.QuestId].Weight > 2 &&
                                                            (unitMainQuest == null || q.Completions[0].ByTroops.TroopsTypeId !=
                                                                unitMainQuest.Completions[0].ByTroops.TroopsTypeId))
                .Take(unitMainQuestTakeCount);
            // Final order: story quests (if enabled), the raid quest, the main unit quest, the
            // other unit quests, then one quest per stats type in the fixed order below. Missing
            // entries are skipped.
            var result = new List<QuestState>();
            if (storyQuests != null)
                result.AddRange(storyQuests);
            Add(result, raidQuest);
            Add(result, unitMainQuest);
            result.AddRange(otherUnitQuests);
            Add(result, GetMilitaryQuestByStats(militaryQuests, StatsTypeId.SuccessfulAttack));
            Add(result, GetMilitaryQuestByStats(militaryQuests, StatsTypeId.SuccessfulIntelligence));
            Add(result, GetMilitaryQuestByStats(militaryQuests, StatsTypeId.ReinforcementsSent));
            Add(result, GetMilitaryQuestByStats(militaryQuests, StatsTypeId.ArtilleryTroopsTraining));
            Add(result, GetMilitaryQuestByStats(militaryQuests, StatsTypeId.ArmouredTroopsTraining));
            Add(result, GetMilitaryQuestByStats(militaryQuests, StatsTypeId.AerospaceTroopsTraining));
            Add(result, GetMilitaryQuestByStats(militaryQuests, StatsTypeId.InfantryTroopsTraining));
            Add(result, GetMilitaryQuestByStats(militaryQuests, StatsTypeId.DefensiveBuildings));
            return result;
        }

        public List<QuestState> GetSortedAchievementQuests()
        {
            // The list is ordered by weight, and ToList stops later passes from rescanning the
            // opened states.
            var achievementQuests = GetQuests(QuestCategoryId.Achievement).ToList();
            var result = new List<QuestState>();
            Add(result, GetMinLevelAchievement(achievementQuests, StatsTypeId.RatingTop10));
            // The two daily-count achievements are picked only when daily data exists. Otherwise
            // their states are not pinned here and are judged by the tail rule below.
            Add(result, DailyQuestData != null ? GetMinLevelAchievement(achievementQuests, StatsTypeId.DailyQuestCompleted) : null);
            Add(result, DailyQuestData != null ? GetMinLevelAchievement(achievementQuests, StatsTypeId.AllianceDailyQuestCompleted) : null);
            Add(result, GetMinLevelAchievement(achievementQuests, StatsTypeId.CaravansSent));
            Add(result, GetMinLevelAchievement(achievementQuests, StatsTypeId.ResourcesMining));
            Add(result, GetMinLevelAchievement(achievementQuests, StatsTypeId.MoneyMining));
            Add(result, GetMinLevelAchievement(achievementQuests, StatsTypeId.TitaniteMining));
            Add(result, GetMinLevelAchievement(achievementQuests, StatsTypeId.UraniumMining));
            // Appends the remaining achievements, leaving out any whose stats type already appears
            // in the result. States with no stats completion always pass the check and are
            // appended.
            result.AddRange(achievementQuests.Where(q => !result.Exists(rq =>
            {
                var firstAchievementType = GetAchievementType(rq);
                var secondAchievementType = GetAchievementType(q);
                if (firstAchievementType == null || secondAchievementType == null)
                    return false;
                return firstAchievementType == secondAchievementType;
            })));
            return result;
        }

        /// <summary>
        /// Null-skipping add, so a missing pick leaves no gap in the list.
        /// </summary>
        private static void Add(List<QuestState> list, QuestState state)
        {
            if (state != null)
                list.Add(state);
        }


        private QuestState GetMinLevelAchievement(IEnumerable<QuestState> states, StatsTypeId typeId)
        {
            var achievementStates = states.Where(q => CheckAchievementType(q, typeId));
            QuestState state = null;
            foreach (var achievementState in achievementStates)
            {
                if (state == null)
                {
                    state = achievementState;
                    continue;
                }

                var stateQuest = this[state.QuestId];
                var achievementStateQuest = this[achievementState.QuestId];
                // A strict comparison keeps the earliest state among equal weights. The indexer is
                // dereferenced without a check, so every state here needs a known quest.
                if (achievementStateQuest.Weight < stateQuest.Weight)
                    state = achievementState;
            }
            return state;
        }


        public StatsTypeId? GetAchievementType(QuestState state)
        {
            // Uses the first stats completion only, and returns null when there are no completions
            // or none of them is stats-based.
            if (state.Completions == null || state.Completions.Count <= 0)
                return null;
            var completion = state.Completions.Find(c => c.ByStats != null);
            if (completion == null)
                return null;
            return completion.ByStats.StatsTypeId;
        }

        private bool CheckAchievementType(QuestState state, StatsTypeId typeId)
        {
            var stateTypeId = GetAchievementType(state);
            // Nullable equality already yields false for null against a value; the extra null
            // check makes that explicit.
            return stateTypeId == typeId && stateTypeId != null;
        }

        public IEnumerable<QuestState> GetDailyQuests()
        {
            // Keeps every Completed state, plus states of known, platform-compatible daily quests.
            var states = OpenedStates.Where(state =>
                state.StateId == QuestStateId.Completed || (Quests.TryGetValue(state.QuestId, out var dailyQuest) && dailyQuest.CategoryId == QuestCategoryId.Daily && IsQuestCompatibleWithPlatform(dailyQuest)));

            // Order: InProgress first, then Completed, then StateId 0, then everything else.
            // OrderBy is stable, so enumeration order holds within each group.
            return states.OrderBy(state =>
            {
                if (state.StateId == QuestStateId.InProgress)
                    return 0;
                if (state.StateId == QuestStateId.Completed)
                    return 1;
                return state.StateId == 0 ? 2 : 3;
            });
        }

        public bool CheckCompletedDailyQuestsAmount()
        {
            var amount = OpenedStates.Where(item =>
                item.StateId == QuestStateId.Completed && Quests.TryGetValue(item.QuestId, out var quest) && quest.CategoryId == QuestCategoryId.Daily).Count();
            // True once at least 10 Completed states belong to daily quests; unknown quest ids are
            // not counted.
            return amount >= 10;
        }

        public IEnumerable<QuestState> GetQuests(QuestCategoryId category, bool needCompletedState = false)
        {
            // Shared filter: known quest of the requested category, not Completed unless
            // needCompletedState, no deadline, and platform-compatible. The lazy result is
            // re-evaluated on each enumeration and ordered by ascending quest weight.
            return OpenedStates.Where(state =>
            {
                if (Quests.TryGetValue(state.QuestId, out var quest))
                    return quest.CategoryId == category && (needCompletedState || state.StateId != QuestStateId.Completed) &&
                           state.TimeDeadline == null && IsQuestCompatibleWithPlatform(quest);
                return false;
            }).OrderBy(qs => this[qs.QuestId].Weight);
        }

        public IEnumerable<QuestState> GetVariaQuests()
        {
            return OpenedStates.Where(state =>
            {
                if (!Quests.TryGetValue(state.QuestId, out var quest))
                    return false;
                // A state stays hidden while HideUntil is still ahead of server UTC time; a null
                // HideUntil never hides it. Deadlines do not exclude varia states.
                if (state.HideUntil != null && state.HideUntil > AppModel.ServerTime.UtcNow)
                    return false;
                return state.StateId != QuestStateId.Completed && IsVariaCategory(state) && IsQuestCompatibleWithPlatform(quest);
            });
        }

        public static bool IsVariaCategory(QuestState state)
        {
            return VariaQuestsPrototypes != null && VariaQuestsPrototypes.Contains(state.PrototypeId);
        }

        public int GetCompletedTutorialQuestsAmount()
        {
            // Counts completed fluent ids that static data marks as tutorial, except 184 and 183.
            // When production technologies are enabled, 173 and 179 are left out as well.
            return CompletedFluentQuests.Count(questId => StaticData.Current.CheckIfQuestIsTutorial(questId) &&
                                                          questId != 184 && questId != 183 &&
                                                          (!AppModel.Settings.Features.ProductionTechnologiesEnabled ||
                                                           questId != 173 && questId != 179));
        }
    }
}
