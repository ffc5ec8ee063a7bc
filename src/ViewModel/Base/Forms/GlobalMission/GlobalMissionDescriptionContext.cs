/*
 * Description tab of the global mission. It shows the text, title, splash image and start button
 * text, plus a countdown or the won rewards, depending on the mission's completion state.
 * Initialize caches the quest and a reference to its quest state, and Refresh rebuilds everything
 * from the user's global mission. While the quest is not completed, a per-tick subscription keeps
 * Duration updated until time runs out. OnGlobalMissionStart, called by the parent form, starts
 * the quest, closes it with the chosen bonuses, or closes it without bonuses. A successful start
 * raises OnGlobalMissionStarted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Misc;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.GlobalMission
{
    public class GlobalMissionDescriptionContext : RefreshableContext
    {
        /// <summary>
        /// Stays null if Initialize found no mission. Refresh tries the lookup again.
        /// </summary>
        private Quest _quest;
        /// <summary>
        /// Used by both close commands. It stays null when Initialize found no global mission.
        /// </summary>
        private UserRef<QuestState> _questStateRef;

        public readonly StringProperty TextTitle = new StringProperty();
        public readonly StringProperty Duration = new StringProperty();
        public readonly StringProperty Text = new StringProperty();
        public readonly StringProperty StartMissionButtonText = new StringProperty();
        public readonly StringProperty SplashImageUrl = new StringProperty();

        public readonly IntProperty MissionStateId = new IntProperty();
        public readonly IntProperty GlobalMissionState = new IntProperty();

        public readonly BoolProperty SelectableBonusExistance = new BoolProperty();
        public readonly BoolProperty CurrentBonusesEmpty = new BoolProperty();

        public readonly GlobalMissionProgressContext Progress = new GlobalMissionProgressContext();
        public readonly Collection<GlobalMissionTrophyItemContext> CurrentRewardsListFirstPart = new Collection<GlobalMissionTrophyItemContext>();
        public readonly Collection<GlobalMissionTrophyItemContext> CurrentRewardsListSecondPart = new Collection<GlobalMissionTrophyItemContext>();

        public GlobalMissionDescriptionContext()
        {
        }

        public event Action OnGlobalMissionStarted;

        protected override void Initialize(UserReadContext user)
        {
            if (user.GlobalEvents.GlobalMission == null)
                return;

            _quest = user.Quests[user.GlobalEvents.GlobalMission.QuestId];
            _questStateRef = new UserRef<QuestState>(user, user.GlobalEvents.GlobalMission);
        }

        protected override void Subscribe(UserReadContext user)
        {
            if (user.GlobalEvents.GlobalMission == null)
                return;

            Subscriber.Enable(user.Quests.QuestStateChanged, user.GlobalEvents.GlobalMission);
            // Completed quests get no per-tick refresh, since no countdown is shown.
            if (user.GlobalEvents.GlobalMission.StateId != QuestStateId.Completed)
                Subscriber.EnableOnNormalized(user);
        }

        protected override void Refresh(UserReadContext user)
        {
            var state = user.GlobalEvents.GlobalMission;
            // Same guard as the parent form. Without a global mission completion nothing here is
            // updated.
            if (state == null || state.Completions == null || state.Completions[0].GlobalMission == null)
                return;

            if (_quest == null)
                _quest = user.Quests[state.QuestId];
            if (_quest == null)
                return;

            var completion = state.Completions[0].GlobalMission;
            var gmState = completion.State;

            Text.Set(GlobalEventsHelper.GetDescriptionText(_quest, gmState));
            MissionStateId.Set((int)gmState);
            TextTitle.Set(GlobalEventsHelper.GetTitleText(gmState));
            GlobalMissionState.Set((int)state.StateId);

            SplashImageUrl.Set(_quest.PictureUrl);
            // While the quest is in progress the start button text keeps its earlier value.
            if (state.StateId != QuestStateId.InProgress)
                StartMissionButtonText.Set(GlobalEventsHelper.GetStartMissionButtonText(state.StateId, gmState));

            // Only InProgress updates the countdown and only Won fills the reward lists. Other
            // states change neither.
            switch (gmState)
            {
                case GlobalMissionStateId.InProgress:
                    SetDurationTime(user);
                    break;
                case GlobalMissionStateId.Won:
                    SetCurrentBonuses(user, state, completion);
                    break;
            }
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            var time = GlobalEventsHelper.GetMissionTime(user);
            // With 90 seconds left the duration is formatted and shown. When no time is left, or
            // time is null, ticking stops and a dirty mark makes Refresh run again.
            if (time != null && time.Value.TotalSeconds > 0)
                Duration.Set(DateFormatHelper.GetDateTimeString(time.Value, DateFormatModes.Full, true));
            else
            {
                Subscriber.DisableOnNormalized();
                MarkAsDirty();
            }
        }

        /// <summary>
        /// Returns null as soon as any bonus lacks a BonusId, so null means not every bonus was
        /// chosen. An empty sequence gives an empty list, not null.
        /// </summary>
        private static List<int> GetSelectedReward(IEnumerable<GlobalMissionTrophyItemContext> bonuses)
        {
            var ret = new List<int>();
            foreach (var bonus in bonuses)
            {
                if (!bonus.BonusId.HasValue)
                    return null;

                ret.Add(bonus.BonusId.Value);
            }
            return ret;
        }

        private void SetCurrentBonuses(UserReadContext user, QuestState questState, QuestCompletionGlobalMission completion)
        {
            var rewardsList = GlobalEventsHelper.GetCurrentBonusesList(user, questState, completion);

            Collection<GlobalMissionTrophyItemContext> firstPartOfList;
            Collection<GlobalMissionTrophyItemContext> secondPartOfList;

            GlobalEventsHelper.DivideBonusesListInHalf(rewardsList, out firstPartOfList, out secondPartOfList);

            CurrentRewardsListFirstPart.Set(firstPartOfList);
            CurrentRewardsListSecondPart.Set(secondPartOfList);

            // True only for a list that exists and is empty. A null list gives false.
            CurrentBonusesEmpty.Set(rewardsList != null && rewardsList.Count == 0);

            var bonusesSelected = GetSelectedReward(CurrentRewardsListFirstPart.Concat(CurrentRewardsListSecondPart));

            // True when at least one listed bonus still has no chosen BonusId. An empty list gives
            // false.
            SelectableBonusExistance.Set(bonusesSelected == null );
        }

        private void ExecuteCollectRewardCmd(UserRef<QuestState> questStateRef)
        {
            var bonusesSelected = GetSelectedReward(CurrentRewardsListFirstPart.Concat(CurrentRewardsListSecondPart));

            // Any bonus without a choice blocks collecting and shows a message box instead.
            if (bonusesSelected == null)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-GlobalMission-bonusWasNotSelected"), DialogResult.Ok, true);
                return;
            }

            // On success the form goes back to the previously open form.
            new CloseQuestCmd(questStateRef, bonusesSelected).IfOk(_ => AppViewModel.Forms.OpenPreviousSync()).Execute();
        }

        private void StartGlobalMission()
        {
            // Needs _quest to be set. The parent switches to the personal info tab through the
            // event once the start succeeds.
            new StartQuestCmd(_quest.Id)
                .IfOk(cmd => { if (OnGlobalMissionStarted != null) OnGlobalMissionStarted(); })
                .Execute();
        }

        /// <summary>
        /// Same formatting as RefreshOnNormalized, but zero or null time leaves Duration unchanged.
        /// </summary>
        private void SetDurationTime(UserReadContext user)
        {
            var time = GlobalEventsHelper.GetMissionTime(user);
            if (time != null && time.Value.TotalSeconds > 0)
                Duration.Set(DateFormatHelper.GetDateTimeString(time.Value, DateFormatModes.Full, true));
        }

        public void OnGlobalMissionStart()
        {
            bool missionIsNewAndNotStarted;
            // The read user is disposed before any command is built or run.
            using (var user = AppModel.ReadUser())
                missionIsNewAndNotStarted = GlobalEventsHelper.CheckIfGlobalMissionIsNew(user);

            if (missionIsNewAndNotStarted)
            {
                StartGlobalMission();
                return;
            }

            if (MissionStateId == null)
                return;

            // MissionStateId holds the integer of the completion state. Value 1 collects the
            // rewards with the chosen bonuses; any other value closes the quest with no bonuses
            // and returns to the previous form.
            if (MissionStateId.Value == 1)
                ExecuteCollectRewardCmd(_questStateRef);
            else
                new CloseQuestCmd(_questStateRef, null).IfOk(_ => AppViewModel.Forms.OpenPreviousSync()).Execute();
        }
    }
}
