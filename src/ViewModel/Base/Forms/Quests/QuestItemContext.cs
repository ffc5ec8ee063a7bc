using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using System;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.ViewModel.Base.Forms.SideMissions;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Forms.Quests {
    /// <summary>
    /// One row of the quest list: the title, group, deadline, icon, progress, rewards and claim or
    /// details actions for one quest state.
    /// </summary>
    public class QuestItemContext : RefreshableContext, ISettableContext2<QuestItemContext.Params> {
        public readonly IntProperty GroupTypeId = new IntProperty();
        public readonly IntProperty QuestPrototypeId = new IntProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty GroupTypeTitle = new StringProperty();
        public readonly StringProperty DeadlineTimeTitle = new StringProperty();
        public readonly StringProperty DeadlineTimeValue = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();
        public readonly BoolProperty IsFirstInGroup = new BoolProperty();
        public readonly BoolProperty IsLastInGroup = new BoolProperty();
        public readonly BoolProperty IsTemporary = new BoolProperty();
        public readonly BoolProperty IsCompleted = new BoolProperty();
        public readonly BoolProperty IsFailed = new BoolProperty();
        public readonly BoolProperty IsHighlightedQuest = new BoolProperty();
        public readonly BoolProperty IsWizardTarget = new BoolProperty();
        public readonly QuestProgressContext Progress = new QuestProgressContext();
        public readonly QuestIconContext Icon = new QuestIconContext();
        public readonly Collection<TrophyItemMiniContext> RewardsList = new Collection<TrophyItemMiniContext>();

        private UserRef<QuestState> _questStateRef;
        private CloseQuestContext _closeQuestContext;

        public QuestItemContext() {
        }

        public void Set(UserReadContext user, Params data) {
            // A null reference leaves all properties and the stored refs from any earlier Set
            // unchanged.
            if (data.QuestStateRef.IsNull) {
                return;
            }
            _questStateRef = data.QuestStateRef;
            _closeQuestContext = data.CloseQuestContext;
            var questState = data.QuestStateRef.Get(user);
            var quest = user.Quests[questState.QuestId];
            if (quest == null) {
                return;
            }
            var isFailed = user.Quests.IsFailed(questState);
            var requiredSceneObject = RequiredSceneObjectHelper.GetRequiredSceneObject(user, questState);
            var isCompleted = questState.StateId == QuestStateId.Completed;
            QuestPrototypeId.Set(quest.PrototypeId);
            IsCompleted.Set(isCompleted);
            IsFailed.Set(isFailed);
            IsFirstInGroup.Set(data.IsFirstInGroup);
            IsLastInGroup.Set(data.IsLastInGroup);
            IsHighlightedQuest.Set(CheckIsHighlightedQuest(questState, quest));
            GroupTypeTitle.Set(QuestItemHelper.GetQuestGroupTitle(data.Group));
            GroupTypeId.Set((int) data.Group);
            Title.Set(QuestsHelper.GetQuestTitle(quest, questState, requiredSceneObject));
            ButtonText.Set(QuestItemHelper.GetClaimRewardButtonText(user, questState));
            SetTimeDeadlineInfo(user.Quests.LeftTimeToDeadLine(questState), isFailed, isCompleted);
            Icon.Set(user, questState, quest, requiredSceneObject);
            Progress.Set(data.QuestStateRef);
            // Rewards show only for completed or recommended quests that have not failed; state
            // bonuses take priority over the quest's default bonuses.
            var rewardsParameters = ValidateRewardVisibility(questState, data.IsRecommended, isFailed) ? TrophiesHelper.GetTrophyItemContexts(user, questState.Bonuses ?? quest.Bonuses) : null;
            RewardsList.Set(user, rewardsParameters);
        }

        protected override void Subscribe(UserReadContext user) {
            if (_questStateRef.IsNull) {
                return;
            }
            var questState = _questStateRef.Get(user);
            // Completed or failed quests get no tick updates since their deadline text no longer
            // changes.
            if (questState.StateId == QuestStateId.Completed || user.Quests.IsFailed(questState)) {
                return;
            }
            Subscriber.EnableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadContext user) {
            if (_questStateRef.IsNull) {
                return;
            }
            var state = _questStateRef.Get(user);
            var deadlineTimeSpan = user.Quests.LeftTimeToDeadLine(state);
            SetTimeDeadlineInfo(user, deadlineTimeSpan, state);
            // Stops ticking once there is no deadline or the quest has failed, which matches the
            // entry rule in Subscribe.
            if (deadlineTimeSpan == null || user.Quests.IsFailed(state)) {
                Subscriber.DisableOnNormalized();
            }
        }

        private static bool CheckIsHighlightedQuest(QuestState questState, Quest quest) {
            // These quests are highlighted: one fixed prototype id and every raid story quest.
            return questState.PrototypeId == 200184 || quest.CategoryId == QuestCategoryId.RaidStory;
        }

        private static bool ValidateRewardVisibility(QuestState questState, bool isRecommended, bool isFailed) {
            var isCompleted = questState != null && questState.StateId == QuestStateId.Completed;
            return (isCompleted || isRecommended) && !isFailed;
        }

        private void SetTimeDeadlineInfo(UserReadContext user, TimeSpan? deadlineTimeSpan, QuestState state) {
            SetTimeDeadlineInfo(deadlineTimeSpan, user.Quests.IsFailed(state), state.StateId == QuestStateId.Completed);
        }

        private void SetTimeDeadlineInfo(TimeSpan? deadlineTimeSpan, bool isFailed, bool isCompleted) {
            if (_questStateRef.IsNull) {
                return;
            }
            var hasTemporaryTime = deadlineTimeSpan != null;
            // A completed quest with a deadline is not shown as temporary unless it has also
            // failed.
            IsTemporary.Set(hasTemporaryTime && (isFailed || !isCompleted));
            DeadlineTimeTitle.Set(QuestsHelper.GetQuestDeadlineTitle(isFailed));
            // Failed quests show the deadline title with an empty value, as do quests with no
            // deadline.
            DeadlineTimeValue.Set(!hasTemporaryTime || isFailed ? string.Empty : FormatHelper.GetDateTimeString(deadlineTimeSpan.Value));
        }

        public void OnOpenQuestInfo() {
            if (_questStateRef.IsNull) {
                return;
            }
            QuestState questState;
            bool isFailed;
            // The user read is closed before a second read opens, so two reads are never held at
            // once.
            using (var user = AppModel.ReadUser()) {
                questState = _questStateRef.Get(user);
                isFailed = user.Quests.IsFailed(questState);
            }
            if (isFailed) {
                return;
            }
            QuestCompletionRaidLocation completionRaidLocation;
            using (UserReadContext user = AppModel.ReadUser()) {
                completionRaidLocation = user.Quests.GetCompletionByRaidLocation(questState);
            }
            // Quests tied to a raid location with both story and step open the side mission form
            // instead of the quest details.
            bool hasCompletionRaidLocation = completionRaidLocation != null && completionRaidLocation.StoryId.HasValue && completionRaidLocation.StepId.HasValue;
            if (hasCompletionRaidLocation) {
                AppViewModel.Forms.Open(FormType.SideMissionInfoForm, new SideMissionContext.State {
                    StoryId = completionRaidLocation.StoryId.Value,
                    StepId = completionRaidLocation.StepId.Value,
                });
                return;
            }
            AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(_questStateRef));
        }

        /// <summary>
        /// The quest is queued first; the batch is flushed only once no completed quests remain, so
        /// several claims close together. A null close context, which Params allows, throws here.
        /// </summary>
        public void OnClaimReward() {
            if (_questStateRef.IsNull) {
                return;
            }
            _closeQuestContext.AddQuest(_questStateRef);
            using (UserReadContext user = AppModel.ReadUserOrUseCurrent()) {
                if (QuestsFilterHelper.CheckForCompletedQuests(user)) {
                    return;
                }
            }
            _closeQuestContext.Flush();
        }

        /// <summary>
        /// CloseQuestContext may be null; that is fine for display, but claiming a reward needs it.
        /// </summary>
        public struct Params {
            public UserRef<QuestState> QuestStateRef;
            public bool IsFirstInGroup;
            public bool IsLastInGroup;
            public bool IsRecommended;
            [CanBeNull]
            public CloseQuestContext CloseQuestContext;
            public QuestItemHelper.QuestGroup Group;
        }
    }
}
