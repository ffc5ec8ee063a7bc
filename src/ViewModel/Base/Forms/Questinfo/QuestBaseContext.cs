/*
 * Abstract view-model that turns one quest state into bindable texts, flags, icon ids, rewards and
 * progress for a quest info form. Subscribe registers for quest state changes and, while a
 * deadline lies ahead, for normalization ticks. Each tick runs RefreshOnNormalized, which redraws
 * only the countdown and drops the tick subscription once no time is left, while Refresh rebuilds
 * every property. Subclasses override the virtual hooks for required scene object, object type,
 * target type, icon and bonuses, and these feed the title, icon and static QuestsUtils fields. The
 * reward and init handlers close the quest or navigate between forms.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.Quests;
using Assets.ViewModel.Forms.Quests;
using Assets.ViewModel.Forms.Questinfo;

namespace Assets.ViewModel.Base.Forms.Questinfo
{
    public abstract class QuestBaseContext : RefreshableContext
    {
        public readonly StringProperty DescriptionText = new StringProperty();
        public readonly StringProperty IntroText = new StringProperty();
        public readonly StringProperty Text = new StringProperty();
        public readonly StringProperty Steps = new StringProperty();
        public readonly StringProperty ProgressText = new StringProperty();
        public readonly StringProperty Time = new StringProperty();
        public readonly BoolProperty IsCompleted = new BoolProperty();
        public readonly IntProperty CategoryIconId = new IntProperty();
        public readonly IntProperty QuestTargetType = new IntProperty();
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly Property<SceneObjectType> ObjectType = new Property<SceneObjectType>();

        public readonly QuestProgressContext Progress = new QuestProgressContext();
        public readonly Collection<TrophyItemRegularContext> QuestReward = new Collection<TrophyItemRegularContext>();
        /// <summary>
        /// May hold a null reference, so Subscribe, Refresh and RefreshOnNormalized each return
        /// early on IsNull and leave every property as it was.
        /// </summary>
        protected UserRef<QuestState> QuestStateRef;
        /// <summary>
        /// Captured in Refresh and read by OnInitQuest, so it stays 0 until a Refresh has got past
        /// the quest lookup.
        /// </summary>
        private int _prototypeId;
        /// <summary>
        /// Rebuilt on every Refresh from GetRequiredSceneObject; with the base hook it wraps null.
        /// </summary>
        protected UserRef<SceneObject> RequiredObjRef;

        protected QuestBaseContext(UserRef<QuestState> state)
        {
            QuestStateRef = state;
        }

        protected override void Subscribe(UserReadContext user)
        {
            if (QuestStateRef.IsNull) return;
            Subscriber.Enable(user.Quests.StatesChanged);
            QuestState state = QuestStateRef.Get(user);
            // A null deadline means there is no countdown, and a deadline already past the
            // normalized time needs no ticks, so ticks are enabled only for a future deadline.
            if (state.TimeDeadline != null)
                if (state.TimeDeadline > user.Normalization.Time)
                    Subscriber.EnableOnNormalized(user);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (QuestStateRef.IsNull) return;
            QuestState state = QuestStateRef.Get(user);
            TimeSpan? leftTime = user.Quests.LeftTimeToDeadLine(state);
            Time.Set(GetTimeString(leftTime, state));
            // Time is written before the check, so the final tick clears the text to empty before
            // the tick subscription is dropped.
            if (leftTime == null)
                Subscriber.DisableOnNormalized();
        }

        protected override void Refresh(UserReadContext user)
        {
            if (QuestStateRef.IsNull) return;
            QuestState state = QuestStateRef.Get(user);
            Quest quest = user.Quests[state.QuestId];
            // A quest id that no longer resolves leaves all properties, including RequiredObjRef,
            // from the previous refresh.
            if (quest == null) return;
            SceneObjectType requiredSceneObjectType = GetRequiredSceneObjectType(user, state);
            RequiredObjRef = new UserRef<SceneObject>(user, GetRequiredSceneObject(user, state));
            ObjectType.Set(requiredSceneObjectType);
            // These static fields are shared by all contexts; the last one refreshed wins, and -1
            // marks no recommended building type.
            QuestsUtils.LastInitedQuestPrototype = -1;
            QuestsUtils.RecommendedQuestBuildingTypeId = requiredSceneObjectType != null ? requiredSceneObjectType.Id : -1;
            _prototypeId = state.PrototypeId;
            bool completed = state.StateId == QuestStateId.Completed;
            QuestsUtils.QuestTargetType? targetType = GetQuestTargetType(state, requiredSceneObjectType);
            // A null target type stops here, after ObjectType, RequiredObjRef and the statics are
            // updated but before completion, rewards, progress or any text change.
            if (targetType == null) return;
            QuestTargetType.Set((int) targetType);
            // A failed quest is shown as completed as well.
            IsCompleted.Set(completed || user.Quests.IsFailed(state));
            int? iconIndex = GetIconIndex(user, state, quest, requiredSceneObjectType);
            // A null index keeps the icon from the previous refresh.
            if (iconIndex != null) 
                IconIndex.Set((int) iconIndex);
            QuestReward.Set(user, GetQuestBonuses(user, state, quest));
            Progress.Set(QuestStateRef);
            Text.Set(GetTitle(quest, state, requiredSceneObjectType));
            IntroText.Set(GetIntroText(quest, state));
            DescriptionText.Set(GetDescriptionText(user, state, quest));
            // Steps are shown only while the quest is not completed.
            Steps.Set(!completed ? QuestsHelper.GetQuestSteps(quest) : string.Empty);
            Time.Set(GetTimeString(user.Quests.LeftTimeToDeadLine(state), state));
            CategoryIconId.Set((int) QuestItemHelper.GetQuestCategoryIconType(user, quest, state));
        }

        protected virtual string GetDescriptionText(UserReadContext user, QuestState state, Quest quest)
        {
            // Completed shows OutroText, or empty if that is null; otherwise IntroText is used
            // when it is non-empty and Text when it is not. For example, IntroText "" and Text
            // "Build" gives "Build".
            return state.StateId == QuestStateId.Completed ? quest.OutroText ?? string.Empty : !string.IsNullOrEmpty(quest.IntroText) ? quest.IntroText : quest.Text;
        }

        protected virtual SceneObject GetRequiredSceneObject(UserReadContext user, QuestState questState)
        {
            return null;
        }

        protected virtual SceneObjectType GetRequiredSceneObjectType(UserReadContext user, QuestState questState)
        {
            return null;
        }

        protected virtual QuestsUtils.QuestTargetType? GetQuestTargetType(QuestState questState, SceneObjectType sot)
        {
            return QuestsUtils.GetQuestTarget(false, questState, sot);
        }

        protected virtual int? GetIconIndex(UserReadContext user, QuestState state, Quest quest, SceneObjectType sot)
        {
            // The base icon is the required type's id, so a type with Id 5 yields 5, and no type
            // yields null.
            return sot == null ? (int?) null : sot.Id;
        }

        private static string GetTimeString(TimeSpan? leftTimeSpan, QuestState questState)
        {
            // Empty when there is no deadline, when the remaining time is zero or negative, when
            // there is no state, or when the quest is completed.
            if (leftTimeSpan == null || leftTimeSpan.Value.TotalSeconds <= 0 || questState == null || questState.StateId == QuestStateId.Completed) return string.Empty;
            return FormatHelper.GetDateTimeString(leftTimeSpan.Value, DateFormatModes.Full, false, false, false, false);
        }

        private static string GetTitle(Quest quest, QuestState questState, SceneObjectType sot)
        {
            if (questState == null || quest == null || string.IsNullOrEmpty(quest.Text) || questState.StateId == QuestStateId.Completed) return string.Empty;
            // The title gets a trailing period and is empty for a completed quest or a quest
            // without Text.
            return QuestsHelper.GetQuestTitle(quest, questState, sot, true) + ".";
        }

        private static string GetIntroText(Quest quest, QuestState questState)
        {
            if (questState == null || quest == null || string.IsNullOrEmpty(quest.IntroText) || questState.StateId == QuestStateId.Completed) return string.Empty;
            return quest.IntroText;
        }

        protected virtual List<Trophies.Parameters> GetQuestBonuses(UserReadContext user, QuestState questState, Quest quest)
        {
            // Per-state bonuses take priority over the quest's own bonuses; an empty list when
            // neither exists.
            return TrophiesHelper.GetTrophyItemContexts(user, questState.Bonuses ?? quest.Bonuses);
        }

        public void OnGetRewardClick()
        {
            ExecuteCollectRewardCmd();
        }

        public void ExecuteCollectRewardCmd()
        {
            var closeQuestCmd = new CloseQuestCmd(QuestStateRef, null);
            // The previous form is opened only when the close command reports success.
            closeQuestCmd.IfOk(cmd => AppViewModel.Forms.OpenPreviousSync()).Execute();
        }

        public void OnReplayClick()
        {
        }

        public void OnInitQuest()
        {
            // Goes back to the previous form only for a live state whose last refreshed prototype
            // matches this id; otherwise the form is closed.
            if (QuestStateRef.IsNull || _prototypeId != 200184)
                AppViewModel.Forms.Close();
            else
                AppViewModel.Forms.OpenPrevious();
        }
    }
}
