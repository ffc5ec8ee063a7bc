using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Logging;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Technologies;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Users;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using QuestCompletion = Assets.Model.Base.Gameplay.Quests.Completions.QuestCompletion;

namespace Assets.Model.Gameplay.Quests
{
    /// <summary>
    /// Quest model that can change state: it caches derived state lists, counts completed daily
    /// quests, and issues completion and refresh commands.
    /// </summary>
    public class QuestWrapper : QuestWrapperReadOnly
    {
        private int _closedQuestsCount;

        public QuestWrapper(User user, UserWrapper wrapper)
            : base(user, wrapper)
        {
            FilterTopAchievement();
        }

        /// <summary>
        /// Rebuilds every cache from OpenedStates, so it must run again after states are added,
        /// removed or filtered.
        /// </summary>
        public void CacheStates()
        {
            ClientStates.Clear();
            StatesWithDeadline.Clear();
            User.GlobalEvents.ClearCache();
            // FacebookIdState is not reset here, so it keeps its previous value when no matching
            // state remains.
            BraredexIdState = null;

            foreach (QuestState state in OpenedStates)
            {
                Quest quest = this[state.QuestId];
                // A state is client-completable when at least one of its completions has ByClient
                // set.
                if (state.Completions != null && (state.Completions.FirstOrDefault(c => c.ByClient != null)) != null)
                {
                    ClientStates.Add(state);
                }
                if (state.TimeDeadline != null)
                {
                    StatesWithDeadline.Add(state);
                }
                if (state.PrototypeId == FluentQuestId.CreateBraredexId)
                {
                    BraredexIdState = state;
                }
                if (state.PrototypeId == FluentQuestId.CreateFacebookId)
                {
                    FacebookIdState = state;
                }

                User.GlobalEvents.Cache(quest, state);
            }

            bool vip = User.Vip.HasData && User.Vip.ActiveState != null;
            bool alliance = User.Alliance.UserInAlliance;

            // The closed count covers only the daily kinds this user can take part in: VIP dailies
            // count only with an active VIP state, and alliance dailies count only while the user
            // is in an alliance.
            if (vip)
            {
                if (alliance)
                {
                    _closedQuestsCount = OpenedStates.Count(s => IsDailyState(s) && s.StateId == QuestStateId.Completed);
                }
                if (!alliance)
                {
                    _closedQuestsCount = OpenedStates.Count(s => IsDailyState(s) && !IsDailyAllianceState(s) && s.StateId == QuestStateId.Completed);
                }
            }
            else
            {
                if (alliance)
                {
                    _closedQuestsCount = OpenedStates.Count(s => IsDailyState(s) && !IsDailyVipState(s) && s.StateId == QuestStateId.Completed);
                }
                if (!alliance)
                {
                    _closedQuestsCount = OpenedStates.Count(s => IsDailyState(s) && !IsDailyVipState(s) && !IsDailyAllianceState(s) && s.StateId == QuestStateId.Completed);
                }
            }
        }

        /// <summary>
        /// Removes opened states whose stats completion tracks TotalResources, and records their
        /// keys in RemovedStates.
        /// </summary>
        public void FilterTopAchievement()
        {
            if (!AppModel.Settings.Features.FilterTopAchievements)
                return;

            if (QuestData.OpenedStateById == null)
                return;

            RemovedStates.Clear();
            List<int> keys = QuestData.OpenedStateById.Keys.ToList();
            // Iterates over a copied key list, so removing entries from the dictionary during the
            // loop is allowed.
            for (int i = keys.Count - 1; i >= 0; i--)
            {
                int key = keys[i];
                QuestState state = QuestData.OpenedStateById[key];
                QuestCompletion completion = state.Completions != null
                    ? state.Completions.FirstOrDefault(c => c.ByStats != null)
                    : null;

                if (completion == null)
                    continue;

                StatsTypeId completionStatsTypeId = completion.ByStats.StatsTypeId;

                if (completionStatsTypeId == StatsTypeId.TotalResources)
                {
                    QuestData.OpenedStateById.Remove(state.QuestId);
                    RemovedStates.Add(key);
                }
            }
        }

        public void AddCompletedWizard(WizardKindId wizard)
        {
            // Creates WizardData on first use; a wizard already in the list is not added a second
            // time.
            UserQuestDataWizard wizardData = QuestData.WizardData ?? (QuestData.WizardData = new UserQuestDataWizard());

            if (!wizardData.CompletedWizards.Contains(wizard))
                wizardData.CompletedWizards.Add(wizard);
        }

        /// <summary>
        /// Adds or replaces quests by Id; a null list is ignored.
        /// </summary>
        public void Update(IList<Quest> quests)
        {
            if (quests == null)
                return;

            foreach (Quest quest in quests)
            {
                Quests[quest.Id] = quest;
            }
        }

        /// <summary>
        /// Refreshes daily quests once fluent quest 319 is completed, subject to the delay, the
        /// per-day limit and the closed-quest cap.
        /// </summary>
        public void RefreshDailyQuests()
        {
            if (QuestData.FluentData == null || QuestData.FluentData.CompletedQuestIds == null)
                return;

            List<int> completedQuestsIds = QuestData.FluentData.CompletedQuestIds;

            if (!completedQuestsIds.Contains(319))
                return;

            // With no daily data yet, the refresh is requested at once and the limits are skipped.
            if (QuestData.DailyData == null)
            {
                RefreshDaily();

                return;
            }

            DateTime now = AppModel.ServerTime.UtcNow;

            // Limits reset at the UTC calendar day boundary, so the first check after midnight
            // always passes the delay and count tests.
            bool sameDay = (now.Date == QuestData.DailyData.LastRefreshTime.Date);

            // Refresh Quests only after the configured delay from last refresh
            double refreshDelayHours = StaticData.Current.DailyQuestData.RefreshDelayHours;
            DateTime nextRefreshTime = QuestData.DailyData.LastRefreshTime.AddHours(refreshDelayHours);
            if (sameDay && nextRefreshTime >= now)
                return;

            // Allow Refresh Quests only the configured number of times a day;
            int refreshesNumberPerDay = StaticData.Current.DailyQuestData.RefreshesNumberPerDay;
            if (sameDay && (QuestData.DailyData.RefreshesNumber >= refreshesNumberPerDay))
                return;

            if (_closedQuestsCount >= StaticData.Current.DailyQuestData.MaximumClosedQuests)
                return;

            // The notification is scheduled only if this refresh still leaves one refresh for the
            // day. For example, with a limit of 3 and 1 refresh used, 1 + 1 < 3, so a notification
            // is scheduled.
            if (sameDay && (QuestData.DailyData.RefreshesNumber + 1 < refreshesNumberPerDay))
                AppModel.LocalNotifications.ScheduleDailyQuestsRefresh(now + TimeSpan.FromHours(refreshDelayHours));

            RefreshDaily();
        }

        private void RefreshDaily()
        {
            new RefreshDailyQuestsCmd()
                .IfOk(cmd => DailyQuestsChanged.Enqueue())
                .Execute();
        }

        public void RefreshQuestsWithDeadline()
        {
            if (StatesWithDeadline.Count == 0)
                return;

            // At most one expired quest is sent per call, so each call issues at most one command.
            foreach (QuestState state in StatesWithDeadline)
            {
                // TimeDeadline is compared with the normalized user time, not with server UTC.
                if (state.TimeDeadline != null && state.TimeDeadline.Value < User.Normalization.Time && state.StateId != QuestStateId.Completed)
                {
                    new TryCompleteQuestWithCounterCmd(new UserRef<QuestState>(UserEditContext.Current, state), QuestCompletionByClientCode.None, 0)
                        .Execute();

                    break;
                }
            }
        }

        public void RefreshSpecificQuests()
        {
            TryCompleteBraredexIdQuest();
            TryCompleteFacebookIdQuest();
        }

        private void TryCompleteBraredexIdQuest()
        {
            if (AppModel.Settings.AuthServer.Credentials.IsGuest ||
                !AppModel.Settings.SocialUser.Data.IsApproved)
                return;

            if (BraredexIdState == null || BraredexIdState.StateId == QuestStateId.Completed)
                return;

            new TryCompleteQuestWithCounterCmd(new UserRef<QuestState>(UserEditContext.Current, BraredexIdState), QuestCompletionByClientCode.CreateGlobalId, 0)
                .Execute();
        }

        private void TryCompleteFacebookIdQuest()
        {
            if (string.IsNullOrEmpty(AppModel.Settings.SocialUser.FacebookUserId))
                return;

            if (FacebookIdState == null || FacebookIdState.StateId == QuestStateId.Completed)
                return;

            new TryCompleteQuestWithCounterCmd(new UserRef<QuestState>(UserEditContext.Current, FacebookIdState), QuestCompletionByClientCode.CreateFacebookId, 0)
                .Execute();
        }

        public void AddState(QuestState state)
        {
            // Dictionary.Add throws if the quest id is already present.
            QuestData.OpenedStateById.Add(state.QuestId, state);
            StatesChanged.Enqueue();
        }

        public void RemoveState(QuestState state)
        {
            QuestData.OpenedStateById.Remove(state.QuestId);
            StatesChanged.Enqueue();
        }

        /// <summary>
        /// Applies the bonuses to the user; RemoveReward applies the exact reverse, so the two must
        /// change together.
        /// </summary>
        public void AddReward(Quest quest, QuestState state, List<int> selectableBonusesIds)
        {
            QuestBonuses bonuses = GetBonuses(quest, state, selectableBonusesIds);
            if (bonuses != null)
            {
                if (bonuses.Resources != null) User.Resources.Add(bonuses.Resources);
                if (bonuses.Troops != null) User.Troops.AddTroops(bonuses.Troops);
                if (bonuses.Experience > 0) User.Experience.AddPoints(bonuses.Experience);
                if (bonuses.SkillPoints > 0) User.Skills.Points += bonuses.SkillPoints;
                if (bonuses.DrawingParts != null && bonuses.DrawingParts.Count > 0)
                {
                    foreach (DrawingPart part in bonuses.DrawingParts)
                    {
                        User.Drawings.AddDrawingPart(part);
                    }
                }
                if (bonuses.BlackMarketItems != null && bonuses.BlackMarketItems.Count > 0)
                {
                    foreach (KeyValuePair<int, int> itemId in bonuses.BlackMarketItems)
                    {
                        User.BlackMarket.AddItems(itemId.Key, itemId.Value,true);
                    }
                }
            }
        }

        public void RemoveReward(Quest quest, QuestState state, List<int> selectableBonusesIds)
        {
            QuestBonuses bonuses = GetBonuses(quest, state, selectableBonusesIds);
            if (bonuses != null)
            {
                if (bonuses.Resources != null) User.Resources.Substract(bonuses.Resources);
                if (bonuses.Troops != null) User.Troops.RemoveTroops(bonuses.Troops);
                if (bonuses.Experience > 0) User.Experience.RemovePoints(bonuses.Experience);
                if (bonuses.SkillPoints > 0) User.Skills.Points -= bonuses.SkillPoints;
                if (bonuses.DrawingParts != null && bonuses.DrawingParts.Count > 0)
                {
                    foreach (DrawingPart part in bonuses.DrawingParts)
                    {
                        User.Drawings.RemoveDrawingPart(part);
                    }
                }
                if (bonuses.BlackMarketItems != null && bonuses.BlackMarketItems.Count > 0)
                {
                    foreach (KeyValuePair<int, int> item in bonuses.BlackMarketItems)
                    {
                        User.BlackMarket.RemoveItems(item.Key, item.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the change to every opened state the filter accepts; raising StatesChanged is
        /// left to the caller.
        /// </summary>
        public void UpdateState(Func<QuestState, bool> filter, Action<QuestState> update)
        {
            if (QuestData == null || QuestData.OpenedStateById == null)
                return;
            foreach (var state in QuestData.OpenedStateById.Values.Where(filter))
            {
                update(state);
            }
        }

        /// <summary>
        /// Sends a command for the first in-progress completion accepted by the predicate, then
        /// stops, so at most one command is sent per call.
        /// </summary>
        public void TryCompleteQuestCompletions(Func<QuestCompletion, bool> tryComplete)
        {
            if (QuestData == null || QuestData.OpenedStateById == null)
                return;
            if (!AppModel.BackgroundGameCmdAllowed)
                return;

            var states = QuestData.OpenedStateById.
                Values.
                Where(q => q.Completions != null
                           && q.StateId == QuestStateId.InProgress
                           && (q.TimeDeadline == null || (q.TimeDeadline != null && AppModel.ServerTime.UtcNow < q.TimeDeadline)));

            foreach (var state in states)
            {
                var completions = state.Completions.Where(c => c.StateId == QuestCompletionStateId.InProgress);
                foreach (var completion in completions)
                {
                    if (tryComplete(completion))
                    {
                        TryCompleteQuestCmd command = completion.ByClient == null ?
                            new TryCompleteQuestCmd(QuestCompletionByClientCode.None, 0) :
                            new TryCompleteQuestCmd(completion.ByClient.Code, completion.ByClient.Param);

                        command.Execute();
                        return;
                    }
                }
            }
        }
    }
}
