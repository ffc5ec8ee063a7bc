/*
 * Shows the description tab of a global mission: its text, images and state ids. Depending on the
 * mission state, it also shows either collection progress with a countdown, or the reward choices
 * after a win. It keeps the quest and a reference to the global mission quest state from
 * Initialize. It subscribes to quest state changes and, when the quest is not completed at
 * subscription, to a normalized tick that updates the remaining time and unsubscribes once the
 * time runs out. OnGlobalMissionStart backs the second button. It starts a new mission, which
 * raises OnGlobalMissionStarted on success, or else closes the quest, passing the chosen bonus ids
 * when the mission state id is 1.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Network.GameServer;
using Assets.Model.Base.Gameplay.Quests;

namespace Assets.ViewModel.Forms.GlobalMission
{
    public class GlobalMissionDescriptionContext : RefreshableContext
    {
        /// <summary>
        /// Raised only after StartQuestCmd succeeds. The parent form listens to it to switch tabs.
        /// </summary>
        public event System.Action OnGlobalMissionStarted;
        
        public readonly StringProperty TextTitle = new StringProperty();
        public readonly StringProperty Duration = new StringProperty();
        public readonly StringProperty Text = new StringProperty();
        public readonly StringProperty TotalCollected = new StringProperty();
        public readonly StringProperty StartMissionButtonText = new StringProperty();
        public readonly StringProperty SplashImageUrl = new StringProperty();
        public readonly StringProperty BonusImageUrl = new StringProperty();
        public readonly FloatProperty MaxBonus = new FloatProperty();
        public readonly FloatProperty ProgressValue = new FloatProperty();
        public readonly IntProperty MissionStateId = new IntProperty();
        public readonly IntProperty GlobalMissionState = new IntProperty();
        public readonly BoolProperty SelectableBonusExistance = new BoolProperty();
        public readonly BoolProperty CurrentBonusesEmpty = new BoolProperty();
        /// <summary>
        /// The rewards are split into two halves for display. GetSelectedReward reads both lists,
        /// first half then second half.
        /// </summary>
        public readonly Collection<GlobalMissionTrophyItemContext> CurrentRewardsListFirstPart = new Collection<GlobalMissionTrophyItemContext>();
        public readonly Collection<GlobalMissionTrophyItemContext> CurrentRewardsListSecondPart = new Collection<GlobalMissionTrophyItemContext>();
        /// <summary>
        /// Stays null if Initialize found no mission. Refresh retries the lookup.
        /// </summary>
        private Quest _quest;
        private UserRef<QuestState> _questStateRef;

        protected override void Initialize(UserReadContext user)
        {
            var globalMission = user.GlobalEvents.GlobalMission;

            if (globalMission == null)
            {
                return;
            }

            _quest = user.Quests[globalMission.QuestId];
            // Captured once, here. If no mission existed at Initialize, the close commands in
            // OnGlobalMissionStart receive a null reference.
            _questStateRef = new UserRef<QuestState>(user, user.GlobalEvents.GlobalMission);
        }

        protected override void Subscribe(UserReadContext user)
        {
            var globalMission = user.GlobalEvents.GlobalMission;
            
            if (globalMission == null)
            {
                return;
            }
            
            Subscriber.Enable(user.Quests.QuestStateChanged, globalMission);
            // The countdown tick is enabled only for a quest that is not completed.
            if (globalMission.StateId != QuestStateId.Completed)
            {
                Subscriber.EnableOnNormalized(user);
            }
        }
        
        protected override void Refresh(UserReadContext user)
        {
            var questState = user.GlobalEvents.GlobalMission;

            if (questState == null || questState.Completions == null || questState.Completions[0].GlobalMission == null)
            {
                return;
            }

            // Looks up the quest lazily when Initialize ran before the mission existed.
            if (_quest == null)
                _quest = user.Quests[questState.QuestId];
            if (_quest == null)
                return;
            
            var completion = questState.Completions[0].GlobalMission;
            var state = completion.State;
            Text.Set(GlobalEventsHelper.GetDescriptionText(_quest, state));
            MissionStateId.Set((int) state);
            TextTitle.Set(GlobalEventsHelper.GetTitleText(state));
            GlobalMissionState.Set((int) questState.StateId);
            SplashImageUrl.Set(_quest.PictureUrl);
            BonusImageUrl.Set(_quest.GlobalMissionBonusIconUrl);

            // While the quest is in progress the button text is not touched, so the previous text
            // stays.
            if (questState.StateId != QuestStateId.InProgress)
            {
                StartMissionButtonText.Set(GlobalEventsHelper.GetStartMissionButtonText(questState.StateId, state));
            }

            switch(state)
            {
                case GlobalMissionStateId.InProgress:
                    TotalCollected.Set(GlobalEventsHelper.GetTotalCollectedBonusText(completion));
                    ProgressValue.Set(GlobalEventsHelper.GetCollectionProgressvalue(completion));
                    MaxBonus.Set(completion.BonusTotalRequired);
                    SetDurationTime(user);
                    break;
                case GlobalMissionStateId.Won:
                    // The quest's own slots take precedence over those of the quest state. If both
                    // are null, Refresh returns here and the previous reward lists stay.
                    var selectableBonuses = _quest.SelectableBonuses ?? questState.SelectableBonuses;
                    if (selectableBonuses == null)
                    {
                        return;
                    }
                    
                    SetCurrentBonuses(user, questState, completion, selectableBonuses);
                    break;
                default:
                    break;
            }
        }

		/// <summary>
		/// Runs on each tick. While time remains it rewrites Duration. Once time is up it stops the
		/// tick and marks the context dirty so that Refresh runs with the new state.
		/// </summary>
		protected override void RefreshOnNormalized(UserReadContext user)
        {
			var missionTime = GlobalEventsHelper.GetMissionTime(user);

            if (missionTime.HasValue && missionTime.Value.TotalSeconds > 0)
            {
                Duration.Set(DateFormatHelper.GetDateTimeString(missionTime.Value, DateFormatModes.Full, true, false));
            }
            else
            {
                Subscriber.DisableOnNormalized();
                MarkAsDirty();
            }
        }
        
        /// <summary>
        /// Returns null as soon as any item has no BonusId, which means some slot is still
        /// unchosen. Ids 3 then null give null. An empty input gives an empty list.
        /// </summary>
        private List<int> GetSelectedReward(IEnumerable<GlobalMissionTrophyItemContext> bonuses)
        {
            var selectedReward = new List<int>();

            foreach (var bonus in bonuses)
            {
                if(!bonus.BonusId.HasValue)
                {
                    return null;
                }
                
                selectedReward.Add(bonus.BonusId.Value);
            }

            return selectedReward;
        }
        
        private void SetCurrentBonuses(UserReadContext user, QuestState questState, QuestCompletionGlobalMission completion, List<SelectableBonusSlot> selectableBonus)
        {
            var currentBonusList = GlobalEventsHelper.GetCurrentBonusesList(user, questState, selectableBonus, completion);
            Collection<GlobalMissionTrophyItemContext> fistListPart, secondListPart;
            GlobalEventsHelper.DivideBonusesListInHalf(currentBonusList, out fistListPart, out secondListPart);
            CurrentRewardsListFirstPart.Set(fistListPart);
            CurrentRewardsListSecondPart.Set(secondListPart);
            // True only for a non-null, empty list. A null list leaves it false.
            CurrentBonusesEmpty.Set(currentBonusList != null && !currentBonusList.AotAny());
            // True while at least one slot still lacks a chosen bonus.
            SelectableBonusExistance.Set(GetSelectedReward(CurrentRewardsListFirstPart.Concat(CurrentRewardsListSecondPart)) == null);
        }

        private void ExecuteCollectRewardCmd(UserRef<QuestState> questStateRef)
        {
            // Reads the item contexts as they are now, so the choices made in them since the last
            // refresh are used.
            var selectedReward = GetSelectedReward(CurrentRewardsListFirstPart.Concat(CurrentRewardsListSecondPart));

            if (selectedReward == null)
            {
                // When any slot is unchosen, shows a message box and sends no command.
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-GlobalMission-bonusWasNotSelected"), Popups.DialogResult.Ok);
                return;
            }
            
            // On success the previous form is reopened.
            new CloseQuestCmd(questStateRef, selectedReward)
                .IfOk(cmd => AppViewModel.Forms.OpenPreviousSync())
                .Execute();
        }
        
        private void StartGlobalMission()
        {                    
            // Relies on _quest having been found by Initialize or Refresh.
            new StartQuestCmd(_quest.Id)
                .IfOk(cmd => { if (OnGlobalMissionStarted != null) OnGlobalMissionStarted(); })
                .Execute();
        }
        
        /// <summary>
        /// Same update as the tick, but it does not unsubscribe when the time has run out. It then
        /// leaves Duration unchanged.
        /// </summary>
        private void SetDurationTime(UserReadContext user)
        {
            var missionTime = GlobalEventsHelper.GetMissionTime(user);

            if (missionTime.HasValue && missionTime.Value.TotalSeconds > 0)
            {
                Duration.Set(DateFormatHelper.GetDateTimeString(missionTime.Value, DateFormatModes.Full, true, false));
            }
        }
        
        public void OnGlobalMissionStart()
        {
            bool isNewGlobalMission;
            // The read context is used only to decide which path to take, and it is disposed
            // before any command runs.
            using (var user = AppModel.ReadUser())
            {
                isNewGlobalMission = GlobalEventsHelper.CheckIfGlobalMissionIsNew(user);
            }

            if (isNewGlobalMission)
            {
                StartGlobalMission();
            }
            else
            {
                if (MissionStateId == null)
                {
                    return;
                }

                // The value comes from Refresh's cast of the completion state. An id of 1 collects
                // the chosen rewards, and any other value closes the quest with a null reward
                // list.
                switch (MissionStateId.Value)
                {
                    case 1:
                        ExecuteCollectRewardCmd(_questStateRef);
                        break;
                    default:
                        new CloseQuestCmd(_questStateRef, null)
                            .IfOk(cmd => AppViewModel.Forms.OpenPreviousSync())
                            .Execute();
                        break;
                }
            }
        }        
    }
}
