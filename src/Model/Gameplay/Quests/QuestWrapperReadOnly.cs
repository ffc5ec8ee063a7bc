/*
 * Answers read-only questions about a user's quests by joining the per-user quest states in
 * QuestData with the Quest definitions in Quests, matched by QuestId. The constructor turns the
 * server's list of opened states into a dictionary keyed by QuestId and clears the list, so every
 * later query reads OpenedStateById. Most queries filter opened states by the category of their
 * Quest, by deadline and by completion state, then order the result by Quest.Weight. Other members
 * resolve bonuses from selectable slots, build localized titles and icon ids from the first
 * completion, and schedule local notifications. Quests and RemovedStates are protected and filled
 * by derived code; lookups here treat an unknown QuestId as null or as not matching.
 */
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Common.Settings;
namespace Assets.Model.Gameplay.Quests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Assets.Model.Common.Events;
    using Assets.Model.Common.Logging;
    using Assets.Dependencies.Logging;
    using Assets.Model.Gameplay.Common.SceneObjectTypes;
    using Assets.Model.Gameplay.Quests.Completions;
    using Assets.Model.Gameplay.Quests.Data;
    using Assets.Model.Gameplay.Static;
    using Assets.Model.Gameplay.Troops;
    using Assets.Model.Gameplay.Users;
    using UnityEngine;

    /// <summary>
    /// Abstract base holding the user's quest data and the queries over it; derived classes supply
    /// the mutating side.
    /// </summary>
    public abstract class QuestWrapperReadOnly
    {
        #region Constants and Fields

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Prototype ids that GetRecommendedQuest never picks. It can refer to
        /// ViralityAchievementPrototypeId declared below because that is a const.
        /// </summary>
        private static readonly int[] NotRecommendedPrototypes = new[]
        {
            FluentQuestId.CreateFacebookId,
            FluentQuestId.FinishAllTutorial,
            ViralityAchievementPrototypeId
        };

        public const int ViralityAchievementPrototypeId = 70756;

        public UserEvent StatesChanged = new UserEvent("QuestWrapper.QuestStatesChanged");

        public UserEvent DailyQuestsChanged = new UserEvent("QuestWrapper.DailyQuestsChanged");

        public UserEvent<QuestState> QuestStateChanged = new UserEvent<QuestState>("QuestWrapper.QuestStateChanged");

        /// <summary>
        /// States kept on the client side; this class only creates the empty list.
        /// </summary>
        public List<QuestState> ClientStates { get; protected set; }

        // Quest states with deadline
        public List<QuestState> StatesWithDeadline { get; protected set; }

        public QuestState BraredexIdState { get; protected set; }

        public QuestState FacebookIdState { get; protected set; }

        /// <summary>
        /// Per-user quest data taken from the user's game data. After construction only
        /// OpenedStateById holds the opened states.
        /// </summary>
        protected UserQuestData QuestData;
        /// <summary>
        /// Quest definitions keyed by QuestId. Every category check goes through this dictionary,
        /// so a state whose QuestId is missing here is left out of the category queries.
        /// </summary>
        protected Dictionary<int, Quest> Quests = new Dictionary<int, Quest>();

        /// <summary>
        /// Ids of states that were removed. GetKnownQuestsIds still reports them as known alongside
        /// the open ones.
        /// </summary>
        protected List<int> RemovedStates = new List<int>();
        protected UserWrapper User;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Builds the lookup once. OpenedStates is set to null right after indexing, so code must
        /// use OpenedStateById from then on. ToDictionary throws if two opened states share a
        /// QuestId.
        /// </summary>
        protected QuestWrapperReadOnly(User user, UserWrapper wrapper)
        {
            ClientStates = new List<QuestState>();
            StatesWithDeadline = new List<QuestState>();
            QuestData = user.GameData.QuestData.MustBeUpdatable();
            QuestData.OpenedStateById = QuestData.OpenedStates.ToDictionary(s => s.QuestId);
            QuestData.OpenedStates = null;
            User = wrapper;
        }

        #endregion

        #region Public

        /// <summary>
        /// Dictionary values, so the order is not defined by insertion. Queries that care about
        /// order sort explicitly.
        /// </summary>
        public IEnumerable<QuestState> OpenedStates
        {
            get
            {
                return QuestData.OpenedStateById.Values;
            }
        }

        public UserQuestDataDaily DailyQuestData
        {
            get
            {
                return QuestData.DailyData;
            }
        }

        public UserQuestDataFirstDeposit FirstDepositData
        {
            get
            {
                return QuestData.FirstDepositData;
            }
        }

        public UserQuestDataDiscount DiscountData
        {
            get
            {
                return QuestData.DiscountData;
            }
        }

        /// <summary>
        /// Returns an empty sequence rather than null when FluentData or its id list is missing, so
        /// callers can enumerate without checks.
        /// </summary>
        public IEnumerable<int> CompletedFluentQuests
        {
            get
            {
                return QuestData.FluentData != null &&
                       QuestData.FluentData.CompletedQuestIds != null
                           ? QuestData.FluentData.CompletedQuestIds.AsReadOnly()
                           : Enumerable.Empty<int>();
            }
        }

        /// <summary>
        /// Achievement type ids are offset by 200000 from the stored completed ids. For example,
        /// typeId 200050 is looked up as 50. Returns false when any level of the data is null.
        /// </summary>
        public bool HasCompletedAchievement(int typeId)
        {
            if (QuestData == null || QuestData.FluentData == null)
                return false;

            var achievements = QuestData.FluentData.CompletedQuestIds;
            if (achievements == null)
                return false;
            return achievements.Contains(typeId - 200000);
        }


        /// <summary>
        /// Checks the Quest definitions by prototype, not the opened states, so it can be true for
        /// a quest with no open state.
        /// </summary>
        public bool HasOpenStateByPrototype(int prototypeId)
        {
            return GetByPrototype(prototypeId) != null;
        }

        public bool HasOpenState(int questId)
        {
            return QuestData.OpenedStateById.ContainsKey(questId);
        }

        public bool IsWizardCompleted(WizardKindId kindId)
        {
            return QuestData.WizardData != null &&
                   QuestData.WizardData.CompletedWizards != null &&
                   QuestData.WizardData.CompletedWizards.Contains(kindId);
        }

        /// <summary>
        /// Returns null for an unknown quest id instead of throwing. Several callers below
        /// dereference the result without a check and so assume the quest is loaded.
        /// </summary>
        public Quest this[int questId]
        {
            get
            {
                Quest quest;
                Quests.TryGetValue(questId, out quest);
                return quest;
            }
        }

        /// <summary>
        /// Linear scan that returns the first opened state with this prototype. The choice is
        /// arbitrary if several opened states share it.
        /// </summary>
        public QuestState GetStateByPrototype(int id)
        {
            return OpenedStates.FirstOrDefault(q => q.PrototypeId == id);
        }

        public QuestState GetStateById(int id)
        {
            QuestState state;
            QuestData.OpenedStateById.TryGetValue(id, out state);
            return state;
        }

        public Quest GetByPrototype(int prototypeId)
        {
            return Quests.Values.FirstOrDefault(q => q.PrototypeId == prototypeId);
        }

        /// <summary>
        /// Ids of defined quests that are currently open or were removed. Definitions the user has
        /// never had are left out.
        /// </summary>
        public List<int> GetKnownQuestsIds()
        {
            return Quests.Keys.Where(q => QuestData.OpenedStateById.ContainsKey(q) || RemovedStates.Contains(q)).ToList();
        }

        /// <summary>
        /// A selection counts only when the ids match the slots exactly. The id count must equal
        /// the slot count and every slot must contain at least one listed id. For example, slots
        /// A{5,6} and B{9} with ids [5,9] pass, while [5] fails on count and falls back to the
        /// state's own bonuses, then the quest's defaults.
        /// </summary>
        public QuestBonuses GetBonuses(
            Quest quest,
            QuestState state,
            List<int> selectableBonusesIds = null)
        {
            var isSelectableBonusSelectionMade = selectableBonusesIds != null &&
                                                 quest.SelectableBonuses != null &&
                                                 selectableBonusesIds.Count == quest.SelectableBonuses.Count &&
                                                 quest.SelectableBonuses.All(
                                                     slot => slot.Bonuses.Any(item => selectableBonusesIds.Contains(item.BonusesId)));

            QuestBonuses bonuses;
            if (isSelectableBonusSelectionMade)
            {
                bonuses = GetSelectedBonuses(quest, selectableBonusesIds);
            }
            else
            {
                bonuses = state.Bonuses ?? quest.Bonuses;
            }

            return bonuses;
        }


        /// <summary>
        /// Looser than GetBonuses: any non-null id list on a quest with slots is treated as a
        /// selection, whatever its size. An incomplete list therefore goes to GetSelectedBonuses,
        /// which fails when a slot has no match.
        /// </summary>
        public QuestBonuses GetEarnedBonuses(
            Quest quest,
            QuestState state,
            List<int> selectableBonusesIds = null)
        {
            var isSelectableBonusSelectionMade = selectableBonusesIds != null &&
                                                 quest.SelectableBonuses != null;

            QuestBonuses bonuses;
            if (isSelectableBonusSelectionMade)
            {
                bonuses = GetSelectedBonuses(quest, selectableBonusesIds);
            }
            else
            {
                bonuses = state.Bonuses ?? quest.Bonuses;
            }

            return bonuses;
        }

        /// <summary>
        /// Picks exactly one bonus per slot and merges all picks into one empty QuestBonuses.
        /// Single throws when a slot has zero or several matching ids. That case is logged and
        /// returns null, while a missing quest or slot list returns an empty, non-null result.
        /// </summary>
        QuestBonuses GetSelectedBonuses(Quest quest, List<int> selectableBonusesIds)
        {
            var dummy = new QuestBonuses();
            if (quest == null || quest.SelectableBonuses == null)
                return dummy;

            var slots = quest.SelectableBonuses;

            List<QuestBonuses> bonusesList;
            try
            {
                bonusesList = slots
                    .Select(slot => slot.Bonuses.Single(item => selectableBonusesIds.Contains(item.BonusesId))).ToList();
            }
            catch (Exception exception)
            {
                Log.Error("Error during selectable bonuses processing", exception);
                return null;
            }
            foreach (var bonuses in bonusesList)
            {
                // Merge returns the combined value, so the result must be assigned back to
                // accumulate across slots.
                dummy = dummy.Merge(bonuses);
            }
            return dummy;
        }

        /// <summary>
        /// Returns the first opened state whose quest is in the FirstDeposit category. It
        /// dereferences the looked-up quest directly, so every opened state is expected to have a
        /// loaded definition.
        /// </summary>
        public QuestState GetFirstDepositState()
        {
            foreach (var state in OpenedStates)
            {
                var quest = this[state.QuestId];
                if (quest.CategoryId == QuestCategoryId.FirstDeposit)
                    return state;
            }
            return null;
        }

        /// <summary>
        /// Null when the state has no deadline. The result is negative once the deadline has
        /// passed.
        /// </summary>
        public TimeSpan? LeftTimeToDeadLine(QuestState questState)
        {
            if (questState.TimeDeadline == null)
                return null;
            return questState.TimeDeadline - AppModel.ServerTime.UtcNow;
        }

        /// <summary>
        /// True only for a Completed state where every completion is either completed or a daily
        /// one. Null Completions count as none, so a Completed state with none returns true.
        /// </summary>
        public bool IsCompleted(QuestState state)
        {
            if (state.StateId != QuestStateId.Completed)
                return false;
            foreach (var completion in state.Completions ?? Enumerable.Empty<QuestCompletion>())
            {
                if (completion.StateId != QuestCompletionStateId.Completed && completion.Daily == null)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Not simply the negation of IsCompleted: both return false for any state that is not
        /// Completed. Failure means the state is Completed but some non-daily completion is not.
        /// </summary>
        public bool IsFailed(QuestState state)
        {
            if (state.StateId != QuestStateId.Completed)
                return false;
            foreach (var completion in state.Completions ?? Enumerable.Empty<QuestCompletion>())
            {
                if (completion.StateId != QuestCompletionStateId.Completed && completion.Daily == null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A daily refresh reminder is scheduled only when the last refresh happened on the current
        /// UTC date and refreshes remain for the day. For example, a last refresh at 09:00 with
        /// RefreshDelayHours 4 and 1 of 3 used schedules 13:00.
        /// </summary>
        public void ScheduleQuestNotification()
        {
            if (QuestData.DailyData != null)
            {
                var lastRefreshTime = QuestData.DailyData.LastRefreshTime;
                var isToday = AppModel.ServerTime.UtcNow.Date == lastRefreshTime.Date;

                var refreshDelayHours = StaticData.Current.DailyQuestData.RefreshDelayHours;
                var maxPerDay = StaticData.Current.DailyQuestData.RefreshesNumberPerDay;
                if (isToday && QuestData.DailyData.RefreshesNumber < maxPerDay)
                {
                    AppModel.LocalNotifications.ScheduleDailyQuestsRefresh(lastRefreshTime + TimeSpan.FromHours(refreshDelayHours));
                }
            }

            // Only first-deposit states with a deadline get an expiry notification. this[...] is
            // dereferenced directly, so each deadline state must have a loaded Quest.
            foreach (var questState in StatesWithDeadline)
            {
                var quest = this[questState.QuestId];
                if (quest.CategoryId == QuestCategoryId.FirstDeposit)
                {
                    if (questState.TimeDeadline != null)
                    {
                        AppModel.LocalNotifications.ScheduleAggressivePackExpired(questState.TimeDeadline.Value);
                    }
                }
            }
        }


        /// <summary>
        /// Story quests include completed ones, so completed states are filtered here. A state
        /// qualifies only if one of its completions has a RaidLocation. Completions must be
        /// non-null, because Where throws on null.
        /// </summary>
        public IEnumerable<QuestState> GetOpenedStoryQuests()
        {
            return GetStoryQuests().
                Where(state => state.StateId != QuestStateId.Completed).
                Where(state => AotFixes.AotAny(state.Completions.Where(completion => completion.RaidLocation != null)));
        }

        /// <summary>
        /// The Is*State helpers return false for unknown quests and otherwise compare the quest's
        /// category. The Vip and Alliance variants also require DailyQuestKind to be set.
        /// </summary>
        public bool IsGlobalMissionState(QuestState state)
        {
            var quest = this[state.QuestId];

            if (quest == null)
                return false;

            return quest.CategoryId == QuestCategoryId.GlobalMission;
        }

        public bool IsPvPState(QuestState state)
        {
            var quest = this[state.QuestId];

            if (quest == null)
                return false;

            return quest.CategoryId == QuestCategoryId.PvP;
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

            return quest.CategoryId == QuestCategoryId.Daily &&
                   quest.DailyQuestKind.HasValue &&
                   quest.DailyQuestKind.Value == DailyQuestKind.Vip;
        }

        public bool IsDailyAllianceState(QuestState state)
        {
            var quest = this[state.QuestId];

            if (quest == null)
                return false;

            return quest.CategoryId == QuestCategoryId.Daily &&
                   quest.DailyQuestKind.HasValue &&
                   quest.DailyQuestKind.Value == DailyQuestKind.Alliance;
        }

        /// <summary>
        /// Seeds the result with the first non-completed opened state of any category. If the loop
        /// finds no eligible state, that seed is returned even when it is a daily or timed state.
        /// </summary>
        public QuestState GetRecommendedQuest()
        {
            var recommendedQuest = QuestData.OpenedStateById.Values.FirstOrDefault(quest => quest.StateId != QuestStateId.Completed);
            if (recommendedQuest == null)
                return null;

            // Running minimum of Weight among eligible states. Because only a strictly greater
            // weight is skipped, a later state with equal weight replaces the current pick.
            var lightWeight = int.MaxValue;
            foreach (var state in QuestData.OpenedStateById.Values)
            {
                var quest = this[state.QuestId];
                if (quest == null)
                    continue;
                if (quest.Weight > lightWeight ||
                    quest.CategoryId == QuestCategoryId.Daily ||
                    quest.CategoryId == QuestCategoryId.FirstDeposit ||
                    quest.CategoryId == QuestCategoryId.GlobalMission ||
                    quest.CategoryId == QuestCategoryId.PvP ||
                    quest.CategoryId == QuestCategoryId.GiftBoxes ||
                    quest.CategoryId == QuestCategoryId.Treasure ||
                    quest.CategoryId == QuestCategoryId.GiftDiscount ||
                    state.StateId == QuestStateId.Completed ||
                    state.TimeDeadline != null ||
                    NotRecommendedPrototypes.Contains(state.PrototypeId))
                {
                    continue;
                }

                // Takes the first building completion, if any. A radar requirement at level 3 or
                // above excludes the state from recommendation.
                var completionAsBuildingQuest = state.Completions != null && state.Completions.Count > 0
                    ? state.Completions.Find(c => c.ByBuilding != null)
                    : null;

                if (completionAsBuildingQuest != null && completionAsBuildingQuest.ByBuilding != null)
                {
                    if (completionAsBuildingQuest.ByBuilding.SotId == BuildingTypeId.BuildingIdIndustrialRadar && completionAsBuildingQuest.ByBuilding.Level >= 3)
                    {
                        continue;
                    }
                }

                recommendedQuest = state;
                lightWeight = quest.Weight;
            }
            return recommendedQuest;
        }

        /// <summary>
        /// Completed states outside the excluded categories. FirstDeposit is not excluded here,
        /// unlike in GetRecommendedQuest.
        /// </summary>
        public IEnumerable<QuestState> GetCompletedQuests()
        {
            return OpenedStates.Where(state =>
                                            {
                                                Quest quest;
                                                if (Quests.TryGetValue(state.QuestId, out quest))
                                                {
                                                    return quest.CategoryId != QuestCategoryId.Daily &&
                                                        quest.CategoryId != QuestCategoryId.GlobalMission &&
                                                        quest.CategoryId != QuestCategoryId.PvP &&
                                                        quest.CategoryId != QuestCategoryId.GiftBoxes &&
                                                        quest.CategoryId != QuestCategoryId.Treasure &&
                                                        quest.CategoryId != QuestCategoryId.GiftDiscount &&
                                                        state.StateId == QuestStateId.Completed;
                                                }
                                                return false;
                                            });
        }

        public IEnumerable<QuestState> GetTemporaryQuests()
        {
            return GetTemporaryQuests(false);
        }

        /// <summary>
        /// Only states with a deadline. Completed ones are kept only when considerCompleted is
        /// true. States whose quest is unknown or in an excluded category are dropped.
        /// </summary>
        public IEnumerable<QuestState> GetTemporaryQuests(bool considerCompleted)
        {
            return OpenedStates.Where(state =>
                                            {
                                                Quest quest;
                                                if (state.TimeDeadline != null && (considerCompleted || state.StateId != QuestStateId.Completed))
                                                {
                                                    if (Quests.TryGetValue(state.QuestId, out quest))
                                                    {
                                                        return quest.CategoryId != QuestCategoryId.Daily &&
                                                               quest.CategoryId != QuestCategoryId.FirstDeposit &&
                                                               quest.CategoryId != QuestCategoryId.PvP &&
                                                               quest.CategoryId != QuestCategoryId.GiftBoxes &&
                                                               quest.CategoryId != QuestCategoryId.Treasure &&
                                                               quest.CategoryId != QuestCategoryId.GiftDiscount &&
                                                               quest.CategoryId != QuestCategoryId.GlobalMission;
                                                    }
                                                }
                                                return false;
                                            });
        }

        public IEnumerable<QuestState> GetTutorialQuests()
        {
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

        public IEnumerable<QuestState> GetMilitaryQuests()
        {
            return GetQuests(QuestCategoryId.Military);
        }

        public IEnumerable<QuestState> GetRaidQuest()
        {
            return GetQuests(QuestCategoryId.Raid);
        }

        public IEnumerable<QuestState> GetAchievementQuests()
        {
            return GetQuests(QuestCategoryId.Achievement);
        }

        /// <summary>
        /// Passes false so completed story states are included. GetOpenedStoryQuests filters them
        /// again.
        /// </summary>
        public IEnumerable<QuestState> GetStoryQuests()
        {
            return GetQuests(QuestCategoryId.RaidStory, false);
        }

        /// <summary>
        /// First military state whose stats completion has the given type, or null.
        /// </summary>
        QuestState GetMilitaryQuestByStats(List<QuestState> militaryQuests, StatsTypeId startsTypeId)
        {
            return militaryQuests.Find(q => CheckAchievementType(q, startsTypeId));
        }

        /// <summary>
        /// Builds the displayed military list in a fixed order: the raid tutorial quest, the
        /// lightest troop quest, then up to one or two more troop quests, then one quest per listed
        /// stats type. Each chosen state needs at least one completion, because Completions[0] is
        /// read.
        /// </summary>
        public List<QuestState> GetSortedMilitaryQuests()
        {
            var questStates = GetMilitaryQuests().Where(q => q.Completions != null && q.StateId != QuestStateId.Completed).ToList();
            var mainTroopsQuestWeight = 2;

            var raidTutorialQuest = GetRaidQuest().FirstOrDefault();

            // Lightest-weight quest whose first completion trains troops. Its troop type is
            // excluded from the follow-up picks below.
            var unitMainQuest = questStates.Where(q => q.Completions[0].ByTroops != null).OrderBy(q => this[q.QuestId].Weight).FirstOrDefault();
            // One extra troop quest is taken when there is no main troop quest, and two when there
            // is one.
            var raidIntermediateQuestCount = unitMainQuest == null ? 1 : 2;

            // Only quests heavier than mainTroopsQuestWeight (2) qualify. Take keeps the original
            // list order, not weight order.
            var quests = questStates.Where(q => q.Completions[0].ByTroops != null &&
                                                this[q.QuestId].Weight > mainTroopsQuestWeight &&
                                                (unitMainQuest == null || q.Completions[0].ByTroops.TroopsTypeId != unitMainQuest.Completions[0].ByTroops.TroopsTypeId)).Take(raidIntermediateQuestCount);

            var militaryQuest = new List<QuestState>();
            Add(militaryQuest, raidTutorialQuest);
            Add(militaryQuest, unitMainQuest);
            militaryQuest.AddRange(quests);

            Add(militaryQuest, GetMilitaryQuestByStats(questStates, StatsTypeId.SuccessfulAttack));
            Add(militaryQuest, GetMilitaryQuestByStats(questStates, StatsTypeId.SuccessfulIntelligence));
            Add(militaryQuest, GetMilitaryQuestByStats(questStates, StatsTypeId.ReinforcementsSent));
            Add(militaryQuest, GetMilitaryQuestByStats(questStates, StatsTypeId.ArtilleryTroopsTraining));
            Add(militaryQuest, GetMilitaryQuestByStats(questStates, StatsTypeId.ArmouredTroopsTraining));
            Add(militaryQuest, GetMilitaryQuestByStats(questStates, StatsTypeId.AerospaceTroopsTraining));
            Add(militaryQuest, GetMilitaryQuestByStats(questStates, StatsTypeId.InfantryTroopsTraining));
            Add(militaryQuest, GetMilitaryQuestByStats(questStates, StatsTypeId.DefensiveBuildings));
            return militaryQuest;
        }

        /// <summary>
        /// Orders achievements: the virality achievement first if it is still open, then the
        /// lightest quest for each listed stats type, then every other achievement. Daily-related
        /// types are skipped when there is no daily data.
        /// </summary>
        public List<QuestState> GetSortedAchievementQuests()
        {
            var questStates = GetAchievementQuests().ToList();
            var achievement = new List<QuestState>();

            // Looked up among all opened states, not only achievement-category ones.
            QuestState virality = GetStateByPrototype(ViralityAchievementPrototypeId);
            if (virality != null && virality.StateId == QuestStateId.Completed)
                virality = null;
            Add(achievement, virality);
            Add(achievement, GetMinLevelAchievement(questStates, StatsTypeId.RatingTop10));
            Add(achievement, DailyQuestData == null ? null : GetMinLevelAchievement(questStates, StatsTypeId.DailyQuestCompleted));
            Add(achievement, DailyQuestData == null ? null : GetMinLevelAchievement(questStates, StatsTypeId.AllianceDailyQuestCompleted));
            Add(achievement, GetMinLevelAchievement(questStates, StatsTypeId.CaravansSent));
            Add(achievement, GetMinLevelAchievement(questStates, StatsTypeId.ResourcesMining));
            Add(achievement, GetMinLevelAchievement(questStates, StatsTypeId.MoneyMining));
            Add(achievement, GetMinLevelAchievement(questStates, StatsTypeId.TitaniteMining));
            Add(achievement, GetMinLevelAchievement(questStates, StatsTypeId.UraniumMining));
            // Appends each remaining state whose stats type matches no already-picked state.
            // Already-picked states are not added twice because they share their own type. States
            // with no stats type are always appended, since null never equals a picked type.
            achievement.AddRange(questStates.Where(q => !achievement.Exists(rq => GetAchievementType(rq) != null && GetAchievementType(rq) == GetAchievementType(q))));
            return achievement;
        }

        /// <summary>
        /// Ignores null so callers can pass lookups that may find nothing.
        /// </summary>
        public void Add(List<QuestState> list, QuestState state)
        {
            if (state != null)
                list.Add(state);
        }

        /// <summary>
        /// Returns the state with the lowest quest Weight among those of the given stats type. On a
        /// tie the first one seen is kept. It returns null when none match, and needs each state's
        /// Quest to be loaded.
        /// </summary>
        QuestState GetMinLevelAchievement(IEnumerable<QuestState> states, StatsTypeId typeId)
        {
            var filteredAchievements = states.Where(q => CheckAchievementType(q, typeId));
            QuestState minQuestAchievement = null;
            foreach (var quest in filteredAchievements)
            {
                if (minQuestAchievement == null)
                {
                    minQuestAchievement = quest;
                    continue;
                }
                var _quest = this[minQuestAchievement.QuestId];
                var _toAddQuest = this[quest.QuestId];
                if (_toAddQuest.Weight < _quest.Weight)
                    minQuestAchievement = quest;
            }
            return minQuestAchievement;
        }

        /// <summary>
        /// Stats type of the first ByStats completion, or null when the state has no completions or
        /// none of them is stats-based.
        /// </summary>
        public StatsTypeId? GetAchievementType(QuestState state)
        {
            if (state.Completions == null || state.Completions.Count <= 0)
                return null;

            var achievementCompletion = state.Completions.Find(c => c.ByStats != null);
            if (achievementCompletion == null || achievementCompletion.ByStats == null)
                return null;

            return achievementCompletion.ByStats.StatsTypeId;
        }

        private bool CheckAchievementType(QuestState state, StatsTypeId typeId)
        {
            var achievementType = GetAchievementType(state);
            // The explicit null test keeps a state with no stats type from ever matching.
            return achievementType == typeId && achievementType != null;
        }

        /// <summary>
        /// Daily states ordered InProgress, Completed, Opened, then any other state. OrderBy is
        /// stable, so states in the same group keep their enumeration order.
        /// </summary>
        public IEnumerable<QuestState> GetDailyQuests()
        {
            return OpenedStates.Where(item =>
                                        {
                                            Quest quest;
                                            return Quests.TryGetValue(item.QuestId, out quest) && quest.CategoryId == QuestCategoryId.Daily;
                                        })
                .OrderBy(state =>
                    {
                        if (state.StateId == QuestStateId.InProgress)
                            return 0;
                        if (state.StateId == QuestStateId.Completed)
                            return 1;
                        if (state.StateId == QuestStateId.Opened)
                            return 2;
                        return 3;
                    });
        }

        /// <summary>
        /// True once ten or more daily states are completed. The count goes through AotFixes rather
        /// than LINQ Count.
        /// </summary>
        public bool CheckCompletedDailyQuestsAmount()
        {
            var amount = AotFixes.AotCount(OpenedStates.Where(item =>
            {
                Quest quest;
                return Quests.TryGetValue(item.QuestId, out quest) && quest.CategoryId == QuestCategoryId.Daily && item.StateId == QuestStateId.Completed;
            }));
            return amount >= 10;
        }

        /// <summary>
        /// A daily quest counts as in progress when it has a start time, whatever its StateId.
        /// </summary>
        public bool DailyQuestsInProgres()
        {
            return GetDailyQuests().Any(dq => dq.TimeStarted.HasValue);
        }

        /// <summary>
        /// Non-timed states of one category ordered by quest Weight. exceptCompleted drops
        /// Completed states. The this[...] lookup in OrderBy cannot be null because the filter
        /// already required the quest to exist.
        /// </summary>
        public IEnumerable<QuestState> GetQuests(QuestCategoryId category, bool exceptCompleted = true)
        {
            return OpenedStates.Where(state =>
            {
                Quest quest;
                if (Quests.TryGetValue(state.QuestId, out quest))
                {
                    return quest.CategoryId == category &&
                        (!exceptCompleted || state.StateId != QuestStateId.Completed) &&
                        state.TimeDeadline == null;
                }

                return false;
            }).OrderBy(qs => this[qs.QuestId].Weight);
        }

        /// <summary>
        /// The quest name is a format string whose placeholders depend on the first completion's
        /// kind. For example, a building completion with CountRequired 3 at level 1 formats as
        /// (type name, 3), and CountRequired 3 at level 2 formats as (3, type name, 2). Building
        /// titles read requiredType.Name without a null check. Combinations that match no branch
        /// fall through, and the method ends with null.
        /// </summary>
        public string GetQuestTitle(
            QuestState questState,
            Quest quest,
            SceneObjectType requiredType)
        {
            if (questState.Completions == null)
                return quest.Name;

            var completion = questState.Completions[0];

            if (completion.ByBuilding != null)
            {
                var currentLevel = questState.Completions[0].ByBuilding.Level;
                var count = questState.Completions[0].ByBuilding.CountRequired;
                if (count > 1 && currentLevel == 1)
                {
                    return string.Format(quest.Name, requiredType.Name, count);
                }
                if (count == 1 && currentLevel == 1)
                {
                    return string.Format(quest.Name, requiredType.Name);
                }
                if (count == 1 && currentLevel > 1)
                {
                    return string.Format(quest.Name, requiredType.Name, currentLevel);
                }
                if (count > 1 && currentLevel > 1)
                {
                    return string.Format(quest.Name, count, requiredType.Name, currentLevel);
                }
            }

            if (completion.ByTechnology != null && requiredType != null)
            {
                return completion.ByTechnology.Level > 1
                           ? string.Format(quest.Name, requiredType.Name, completion.ByTechnology.Level)
                           : string.Format(quest.Name, requiredType.Name);
            }

            if (completion.ByTroops != null)
            {
                if (requiredType != null && completion.ByTroops.CountRequired > 1)
                {
                    return string.Format(quest.Name, requiredType.Name, completion.ByTroops.CountRequired);
                }
                return quest.Name;
            }

            if (completion.ByStats != null)
            {
                return string.Format(quest.Name, completion.ByStats.ValueRequired);
            }

            if (completion.ByServer != null
                || completion.ByClient != null
                || completion.RaidLocation != null
                || completion.ByDrawingOrTechnology != null)
            {
                return quest.Name;
            }

            if (completion.ByBattle != null)
            {
                // For robberies, the set of optional fields decides which values fill the name.
                // For example, both a level and a count without target resources give (level,
                // count). Order kinds not listed return null.
                switch (completion.ByBattle.OrderId)
                {
                    case TroopsOrderId.Intelligence:
                    case TroopsOrderId.Bunker:
                        return quest.Name;
                    case TroopsOrderId.Robbery:
                        if (completion.ByBattle.MinDemandedUserLevel.HasValue
                            && !completion.ByBattle.InitialRobberyCount.HasValue)
                        {
                            return string.Format(quest.Name, completion.ByBattle.MinDemandedUserLevel.Value);
                        }
                        if (!completion.ByBattle.MinDemandedUserLevel.HasValue
                            && completion.ByBattle.InitialRobberyCount.HasValue
                            && !completion.ByBattle.TargetResources.HasValue)
                        {
                            return string.Format(quest.Name, completion.ByBattle.InitialRobberyCount.Value);
                        }
                        if (completion.ByBattle.MinDemandedUserLevel.HasValue
                            && completion.ByBattle.InitialRobberyCount.HasValue
                            && !completion.ByBattle.TargetResources.HasValue)
                        {
                            return
                                string.Format(
                                    quest.Name,
                                    completion.ByBattle.MinDemandedUserLevel.Value,
                                    completion.ByBattle.InitialRobberyCount.Value);
                        }
                        if (completion.ByBattle.InitialRobberyCount.HasValue
                            && completion.ByBattle.TargetResources.HasValue)
                        {
                            return
                                string.Format(
                                    quest.Name,
                                    completion.ByBattle.TargetResources.Value,
                                    completion.ByBattle.InitialRobberyCount.Value);
                        }
                        if (!completion.ByBattle.InitialRobberyCount.HasValue
                            && completion.ByBattle.TargetResources.HasValue)
                        {
                            return string.Format(quest.Name, completion.ByBattle.TargetResources.Value);
                        }
                        return quest.Name;
                    case TroopsOrderId.All:
                        return quest.Name;
                }
            }
            return null;
        }

        /// <summary>
        /// Icon id from the first completion: the building or technology SotId, the troop or stats
        /// enum value, -1 for raid locations, and the prototype id otherwise or when there are no
        /// completions.
        /// </summary>
        public int GetQuestIconId(QuestState questState)
        {
            var completions = questState.Completions;
            if (completions == null)
                return questState.PrototypeId;

            var questCompletionBase = completions[0];

            if (questCompletionBase.ByBuilding != null)
            {
                return questCompletionBase.ByBuilding.SotId;
            }
            if (questCompletionBase.ByTechnology != null)
            {
                return questCompletionBase.ByTechnology.SotId;
            }
            if (questCompletionBase.ByTroops != null)
            {
                return (int)questCompletionBase.ByTroops.TroopsTypeId;
            }
            if (questCompletionBase.ByStats != null)
            {
                return (int)questCompletionBase.ByStats.StatsTypeId;
            }
            if (questCompletionBase.RaidLocation != null)
            {
                return -1;
            }

            return questState.PrototypeId;
        }

        /// <summary>
        /// Counts completed fluent ids that static data marks as tutorial, leaving out ids 184 and
        /// 183.
        /// </summary>
        public int GetCompletedTutorialQuestsAmount()
        {
            return CompletedFluentQuests.Count(questId => StaticData.Current.CheckIfQuestIsTutorial(questId)
                && questId != 184
                && questId != 183);
        }

        #endregion

        public UserEvent AggressiveStatesChanged = new UserEvent("QuestWrapper.AggressiveStatesChanged");

        public IEnumerable<QuestState> GetAbilityQuests()
        {
            return GetQuests(QuestCategoryId.DragonAbilityResearch);
        }

        public QuestCompletionByAbility GetCompletionByAbility(QuestState questState)
        {
            var completion = GetCompletion(questState, c => c.ByAbility != null);
            return completion == null ? null : completion.ByAbility;
        }

        public QuestCompletionByBattle GetCompletionByBattle(QuestState questState)
        {
            var completion = GetCompletion(questState, c => c.ByBattle != null);
            return completion == null ? null : completion.ByBattle;
        }

        /// <summary>
        /// Prefers a building completion with nothing built yet. It falls back to the first
        /// building completion of any kind.
        /// </summary>
        public QuestCompletionByBuilding GetCompletionByBuilding(QuestState questState)
        {
            var completion = GetCompletion(questState, c => c.ByBuilding != null && c.ByBuilding.CountBuilt == 0);
            if (completion != null)
                return completion.ByBuilding;

            var anyCompletion = GetCompletion(questState, c => c.ByBuilding != null);
            if (anyCompletion != null)
                return anyCompletion.ByBuilding;

            return null;
        }

        public QuestCompletionByClient GetCompletionByClient(QuestState questState)
        {
            var completion = GetCompletion(questState, c => c.ByClient != null);
            return completion == null ? null : completion.ByClient;
        }

        public QuestCompletionByDrawingOrTechnology GetCompletionByDrawingOrTechnology(QuestState questState)
        {
            var completion = GetCompletion(questState, c => c.ByDrawingOrTechnology != null);
            return completion == null ? null : completion.ByDrawingOrTechnology;
        }

        public QuestCompletionDynamicMine GetCompletionByDynamicMine(QuestState questState)
        {
            var completion = GetCompletion(questState, c => c.DynamicMine != null);
            return completion == null ? null : completion.DynamicMine;
        }

        public QuestCompletionRaidLocation GetCompletionByRaidLocation(QuestState questState)
        {
            var completion = GetCompletion(questState, c => c.RaidLocation != null);
            return completion == null ? null : completion.RaidLocation;
        }

        public QuestCompletionByStats GetCompletionByStats(QuestState questState)
        {
            var completion = GetCompletion(questState, c => c.ByStats != null);
            return completion == null ? null : completion.ByStats;
        }

        public QuestCompletionByTechnology GetCompletionByTechnology(QuestState questState)
        {
            var completion = GetCompletion(questState, c => c.ByTechnology != null);
            return completion == null ? null : completion.ByTechnology;
        }

        public QuestCompletionByTroops GetCompletionByTroops(QuestState questState)
        {
            var completion = GetCompletion(questState, c => c.ByTroops != null);
            return completion == null ? null : completion.ByTroops;
        }

        public IEnumerable<QuestState> GetDynamicMineQuests(bool needCompletedState)
        {
            // The flag is passed as exceptCompleted, so true drops completed states.
            return GetQuests(QuestCategoryId.DynamicMine, needCompletedState);
        }

        /// <summary>
        /// Returns an empty list when aggressive packs are hidden by a feature flag and a Treasure
        /// or GiftDiscount event is running. Otherwise it lists the first-deposit states whose
        /// deadline has not passed against normalized time.
        /// </summary>
        public List<QuestState> GetFirstDepositStates()
        {
            var result = new List<QuestState>();
            if (AppModel.Settings.Features.HideAggressivePacks)
            {
                if (User.GlobalEvents.Treasure != null || User.GlobalEvents.GiftDiscount != null)
                    return result;
            }
            foreach (var state in OpenedStates)
            {
                if (state.FirstDepositDeadline != null && state.FirstDepositDeadline < User.Normalization.Time) continue;
                var quest = this[state.QuestId];
                if (quest != null && quest.CategoryId == QuestCategoryId.FirstDeposit)
                    result.Add(state);
            }
            // Sorts ascending by the first-deposit completion's Weight, with a missing completion
            // counting as 0. List.Sort is not stable, so equal weights may change order.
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
        /// Returns LastRefreshTime plus RefreshDelayHours while refreshes remain and that time has
        /// not passed, otherwise the next midnight of normalized time. For example, a refresh at
        /// 10:00 with a 4-hour delay, 1 of 3 used and now 12:00 returns 14:00. DailyQuestData must
        /// be non-null.
        /// </summary>
        public DateTime GetNextDailyQuestsTime()
        {
            var currentNormalizedTime = User.Normalization.Time;
            var staticDailyQuestData = StaticData.Current.DailyQuestData;
            var nextRefreshTime = DailyQuestData.LastRefreshTime.AddHours(staticDailyQuestData.RefreshDelayHours);
            var canRefresh = DailyQuestData.RefreshesNumber >= staticDailyQuestData.RefreshesNumberPerDay
                             || currentNormalizedTime > nextRefreshTime;
            return !canRefresh ? nextRefreshTime : currentNormalizedTime.Date.AddDays(1);
        }

        /// <summary>
        /// Open states whose prototype is in VariaQuestsPrototypes and whose quest is known, shown
        /// on this platform, and not hidden until a later server time.
        /// </summary>
        public IEnumerable<QuestState> GetVariaQuests()
        {
            return OpenedStates.Where(state =>
            {
                if (!Quests.TryGetValue(state.QuestId, out var quest))
                    return false;
                if (state.HideUntil != null && state.HideUntil > AppModel.ServerTime.UtcNow)
                    return false;
                return state.StateId != QuestStateId.Completed && IsVariaCategory(state) && IsQuestCompatibleWithPlatform(quest);
            });
        }

        public bool IsDynamicGift(QuestState state)
        {
            // Both bounds are inclusive: 190000 and 199999 both count.
            return state.PrototypeId >= GiftDynamicMinPrototypeId && state.PrototypeId <= GiftDynamicMaxPrototypeId;
        }

        public static bool IsVariaCategory(QuestState state)
        {
            return VariaQuestsPrototypes != null && VariaQuestsPrototypes.Contains(state.PrototypeId);
        }

        /// <summary>
        /// First completion matching the filter, or null when the state, its completions or a match
        /// is missing.
        /// </summary>
        public QuestCompletion GetCompletion(QuestState state, Predicate<QuestCompletion> filter)
        {
            if (state == null || state.Completions == null || state.Completions.Count == 0)
                return null;
            var completion = state.Completions.Find(filter);
            if (completion == null)
                return null;
            return completion;
        }

        /// <summary>
        /// HideOnClient is a flag set of platforms. Any device that is not iOS is treated as
        /// Android, and a quest is hidden when its flags include the current platform.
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

        public const int GiftDynamicMinPrototypeId = 190000;

        public const int GiftDynamicMaxPrototypeId = 199999;

        /// <summary>
        /// Prototype ids treated as the Varia category by IsVariaCategory and GetVariaQuests.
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
    }
}
