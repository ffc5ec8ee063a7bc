/*
 * Shows the PvP event's description, remaining time, progress and rewards, and starts, closes or
 * collects the quest. Initialize caches the quest and a reference to its state, which the start
 * and close commands use later. Subscribe listens for quest state changes and, while the quest is
 * not completed, for normalized ticks that drive the countdown. Refresh chooses what to show from
 * the state PvpQuestHelper computes: an in-progress quest gets its duration and progress, and a
 * won quest triggers a rating request whose success fills the reward list. OnGlobalMissionStart
 * either starts a new quest, raising OnPvpQuestStarted on success, or closes the current one and
 * returns to the previous form.
 */
using System;
using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Ratings.PvP;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.Questinfo;

namespace Assets.ViewModel.Forms.PVPQuest
{
    public class PvpQuestDescriptionContext : RefreshableContext
    {
        private Quest _quest;
        /// <summary>
        /// This reference is passed to CloseQuestCmd. It stays null if no PvP event existed at
        /// Initialize.
        /// </summary>
        private UserRef<QuestState> _questStateRef;

        /// <summary>
        /// Raised only after StartQuestCmd succeeds. PvpQuestContext reacts to it by switching to
        /// the personal info tab.
        /// </summary>
        public event Action OnPvpQuestStarted;

        public readonly StringProperty TextTitle = new StringProperty();
        public readonly StringProperty Duration = new StringProperty();
        public readonly StringProperty Text = new StringProperty();
        public readonly StringProperty StartMissionButtonText = new StringProperty();

        public readonly IntProperty MissionStateId = new IntProperty();
        public readonly IntProperty GlobalMissionState = new IntProperty();

        public readonly BoolProperty IsLoading = new BoolProperty();
        public readonly BoolProperty SelectableBonusExistance = new BoolProperty();
        public readonly BoolProperty CurrentBonusesEmpty = new BoolProperty();

        public readonly Collection<TrophyItemContext> RewardsList = new Collection<TrophyItemContext>();
        public readonly PvpQuestProgressContext Progress = new PvpQuestProgressContext();

        protected override void Initialize(UserReadContext user)
        {
            if (user.GlobalEvents.PvP == null)
                return;

            _quest = user.Quests[user.GlobalEvents.PvP.QuestId];
            _questStateRef = new UserRef<QuestState>(user, user.GlobalEvents.PvP);
        }

        protected override void Subscribe(UserReadContext user)
        {
            if (user.GlobalEvents.PvP == null)
                return;

            Subscriber.Enable(user.Quests.QuestStateChanged, user.GlobalEvents.PvP);
            // Ticks are needed only for the countdown, so a completed quest does not subscribe to
            // them.
            if (user.GlobalEvents.PvP.StateId != QuestStateId.Completed)
                Subscriber.EnableOnNormalized(user);
        }

        protected override void Refresh(UserReadContext user)
        {
            var questState = user.GlobalEvents.PvP;
            if (questState == null || questState.Completions == null || questState.Completions[0].PvP == null)
                return;

            var completion = questState.Completions[0].PvP;

            var missionState = PvpQuestHelper.GetPvpQuestState(questState);

            Text.Set(PvpQuestHelper.GetDescriptionText(_quest, missionState, completion.PointsGathered));
            MissionStateId.Set((int) missionState);
            TextTitle.Set(PvpQuestHelper.GetTitleText(missionState, questState.StateId, completion.PointsGathered));
            GlobalMissionState.Set((int) questState.StateId);

            // While the quest is in progress the button keeps its previous text. The second
            // argument tells the helper whether the completion holds a reward.
            if (questState.StateId != QuestStateId.InProgress)
                StartMissionButtonText.Set(PvpQuestHelper.GetStartMissionButtonText(questState.StateId,
                    PvpQuestHelper.GetPvpQuestReward(completion) != null));

            // ReSharper disable once ConvertIfStatementToSwitchStatement
            if (missionState == PvpQuestHelper.PvpQuestState.InProgress)
            {
                // Duration and progress are updated only for the InProgress state. A Won state
                // requests fresh rating data instead, and any other state updates neither.
                SetDurationTime(user);
                Progress.Set(questState);
            }
            else if (missionState == PvpQuestHelper.PvpQuestState.Won)
                UpdateQuest();
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // Each tick shows the remaining time. Once that time is unknown or has run out, ticks
            // stop and MarkAsDirty forces a full Refresh, which can then show the new state.
            var durationTime = PvpQuestHelper.GetMissionTime(user);
            if (durationTime != null && durationTime.Value.TotalSeconds > 0)
                Duration.Set(DateFormatHelper.GetDateTimeString(durationTime.Value, DateFormatModes.Full, true, false));
            else
            {
                Subscriber.DisableOnNormalized();
                MarkAsDirty();
            }
        }

        private void UpdateQuest()
        {
            // IsLoading is true while the request runs and false after either success or error. On
            // success the user is read again, and the reward list is replaced only when a reward
            // exists.
            new GetUserPvPRatingCmd()
                .IfStarting(cmd => IsLoading.Set(true))
                .IfOk(cmd =>
                {
                    IsLoading.Set(false);

                    using (var user = AppModel.ReadUserOrUseCurrent())
                    {
                        // Checks the data again inside the callback, because the event may have
                        // changed while the request was running.
                        if (user.GlobalEvents.PvP == null || user.GlobalEvents.PvP.Completions == null)
                            return;

                        var completion = user.GlobalEvents.PvP.Completions[0].PvP;
                        var reward = PvpQuestHelper.GetPvpQuestReward(completion);

                        if (reward != null)
                            RewardsList.Set(QuestRewardHelper.CreateTrophyItemContextList(reward));
                    }
                })
                .IfError(cmd => IsLoading.Set(false))
                .Execute();
        }

        private static void ExecuteCollectRewardCmd(UserRef<QuestState> questStateRef)
        {
            // Collecting a won reward runs a CloseQuestCmd on the cached state reference.
            new CloseQuestCmd(questStateRef).Execute();
        }

        private void StartGlobalMission()
        {
            // Uses the quest cached in Initialize.
            new StartQuestCmd(_quest.Id)
                .IfOk(cmd =>
                {
                    if (OnPvpQuestStarted != null)
                        OnPvpQuestStarted();
                })
                .Execute();
        }

        private void SetDurationTime(UserReadContext user)
        {
            var missionTime = PvpQuestHelper.GetMissionTime(user);
            // Unlike RefreshOnNormalized, this does not stop ticks when the time is up. The
            // Duration text is just left as it was.
            if (missionTime != null && missionTime.Value.TotalSeconds > 0)
                Duration.Set(DateFormatHelper.GetDateTimeString(missionTime.Value, DateFormatModes.Full, true, false));
        }

        public void OnGlobalMissionStart()
        {
            bool isPvpQuestNew;
            QuestState questState;
            // The needed values are copied out of the using scope before any command runs.
            using (var user = AppModel.ReadUser())
            {
                isPvpQuestNew = GlobalEventsHelper.CheckIfPvpQuestIsNew(user);
                questState = user.GlobalEvents.PvP;
            }

            // A new quest is started and the form stays open. The tab switch arrives later through
            // OnPvpQuestStarted.
            if (isPvpQuestNew)
            {
                StartGlobalMission();
                return;
            }

            if (questState == null)
                return;

            var missionState = PvpQuestHelper.GetPvpQuestState(questState);
            if (missionState == PvpQuestHelper.PvpQuestState.Won)
                ExecuteCollectRewardCmd(_questStateRef);
            else
                new CloseQuestCmd(_questStateRef).Execute();

            // After a close or a collect, the previous form is opened whatever the outcome.
            AppViewModel.Forms.OpenPrevious();
        }
    }
}
