/*
 * Backs one daily-quest list entry. Set stores the quest's description, state reference and quest,
 * and fills the fixed labels. Refresh, called with the user's read context, derives the flags,
 * duration text, boost price and reward items from the current quest state. While a quest is in
 * progress and not past its deadline, Refresh enables normalization ticks, and RefreshOnNormalized
 * updates the countdown until the deadline passes, then stops the ticks and moves the entry to the
 * before-completed look. The action methods send start, close and boost commands and raise
 * kind-based events for the owning list, and they read what Set stored, so Set must run first.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Base;
using Assets.Model.Base.Gameplay.Quests;
using Assets.ViewModel.Base.Forms.Boost;

namespace Assets.ViewModel.Forms.DailyQuests
{
    public class DailyQuestItemContext : RefreshableContext
    {
        #region Data

        /// <summary>
        /// Resolved against the user context on every use, so each refresh reads the state through
        /// the context it is given.
        /// </summary>
        private UserRef<QuestState> _currentQuestStateRef;
        private Quest _curreQuest;
        private DailyQuestKind _kind;
        /// <summary>
        /// Cached by Refresh only when ForceBoost is on; OnBoostQuestProgress reuses it for the
        /// funds check and the confirmation popup.
        /// </summary>
        private Resources _boostCost;

        #endregion

        #region Properties

        public readonly Collection<DailyQuestRewardItemContext> Items = new Collection<DailyQuestRewardItemContext>();

        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty Time = new StringProperty();
        public readonly StringProperty Difficulty = new StringProperty();
        public readonly StringProperty ProgressTitle = new StringProperty();

        public readonly FloatProperty ProgressValue = new FloatProperty();
        public readonly FloatProperty ProgressTimeLeft = new FloatProperty();

        public readonly IntProperty IconIndex = new IntProperty();
        public readonly IntProperty DifficultyIndex = new IntProperty();

        public readonly BoolProperty ShowIconGlow = new BoolProperty();
        public readonly BoolProperty ShowStartButton = new BoolProperty();
        public readonly BoolProperty ShowBoostButton = new BoolProperty();

        public readonly BoolProperty StartButtonEnabled = new BoolProperty();

        public readonly StringProperty BoostCost = new StringProperty();

        /// <summary>
        /// True when the user owns no time boost items, so the boost has to be paid for directly
        /// instead of chosen in the boost form.
        /// </summary>
        public readonly BoolProperty ForceBoost = new BoolProperty();
        public readonly BoolProperty Completed = new BoolProperty();
        /// <summary>
        /// Set once the deadline has passed while the state still reports InProgress.
        /// </summary>
        public readonly BoolProperty BeforeCompleted = new BoolProperty();
        public readonly BoolProperty InProgress = new BoolProperty();
        public readonly BoolProperty New = new BoolProperty();

        #endregion

        #region Events

        public event Action<DailyQuestKind> OnQuestStarted;
        public event Action<DailyQuestKind> OnQuestCompleted;
        public event Action<DailyQuestKind> OnRewardCollected;
        #endregion

        /// <summary>
        /// Must be called before the context is subscribed or refreshed. Indices are shifted to
        /// zero-based: a rareness whose numeric value is 3 gives DifficultyIndex 2, and
        /// DailyQuestTypeId 1 gives IconIndex 0. Glow is shown for every rareness except Basic.
        /// </summary>
        public void Set(DailyQuestDescription description, UserRef<QuestState> stateRef, Quest quest)
        {
            Title.Set(description.Name);
            _currentQuestStateRef = stateRef;
            _kind = description.Kind;
            _curreQuest = quest;
            DifficultyIndex.Set((int)description.Rareness - 1);
            ShowIconGlow.Set(description.Rareness != DailyQuestRareness.Basic);
            IconIndex.Set(description.DailyQuestTypeId - 1);
            // A rareness not listed here leaves Difficulty with its previous text.
            switch (description.Rareness)
            {
                case DailyQuestRareness.Basic:
                    Difficulty.Set(Localizer.Instance.Localize("controls-dailyQuestListItem-difficultyBasic"));
                    break;

                case DailyQuestRareness.Common:
                    Difficulty.Set(Localizer.Instance.Localize("controls-dailyQuestListItem-difficultyCommon"));
                    break;

                case DailyQuestRareness.Rare:
                    Difficulty.Set(Localizer.Instance.Localize("controls-dailyQuestListItem-difficultyRare"));
                    break;

                case DailyQuestRareness.Epic:
                    Difficulty.Set(Localizer.Instance.Localize("controls-dailyQuestListItem-difficultyEpic"));
                    break;

                case DailyQuestRareness.Uncommon:
                    Difficulty.Set(Localizer.Instance.Localize("controls-dailyQuestListItem-difficultyUncommon"));
                    break;
            }
        }

        /// <summary>
        /// Ties refreshes to state-change notifications for this one quest state, not for all
        /// quests.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.QuestStateChanged, _currentQuestStateRef.Get(user));
        }

        /// <summary>
        /// Runs on each normalization tick while Refresh has it enabled; a state with no deadline
        /// is left alone. Once time left is zero or below, ticks are turned off so this stops
        /// firing, matching CheckProgressTimeExpired, where exactly zero also counts as expired.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            var state = _currentQuestStateRef.Get(user);
            if (state.TimeDeadline == null)
                return;

            var timeLeft = state.TimeDeadline.Value - user.Normalization.Time;
            if (timeLeft.TotalSeconds > 0)
            {
                ProgressTitle.Set(DateFormatHelper.GetDateTimeString(timeLeft, DateFormatModes.Full, false, false));
            }
            else
            {
                Subscriber.DisableOnNormalized();
                BeforeCompleted.Set(true);
                InProgress.Set(false);
            }
        }

        /// <summary>
        /// New, ShowStartButton, Completed and InProgress are recomputed from StateId on every
        /// call, so only the flag for the current state stays on.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            var state = _currentQuestStateRef.Get(user);

            New.Set(state.StateId == QuestStateId.New);
            ShowStartButton.Set(state.StateId == QuestStateId.New);
            Completed.Set(state.StateId == QuestStateId.Completed);
            InProgress.Set(state.StateId == QuestStateId.InProgress);
            // Expects at least one entry in Completions; for example DurationMinutes 90 becomes a
            // 1 h 30 min span before formatting.
            Time.Set(DateFormatHelper.GetDateTimeString(
                TimeSpan.FromMinutes(state.Completions[0].Daily.DurationMinutes), DateFormatModes.Full, false, false));

            switch (state.StateId)
            {
                case QuestStateId.New:
                    break;

                case QuestStateId.InProgress:
                    // An in-progress quest already past its deadline skips the countdown and goes
                    // straight to the before-completed look.
                    if (!CheckProgressTimeExpired(user))
                    {
                        Subscriber.EnableOnNormalized(user);
                        RefreshProgress(user);

                        ShowBoostButton.Set(true);

                        ForceBoost.Set(!BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems));
                        if (ForceBoost.Value)
                        {
                            // The price is looked up by quest id, and only its GoldMoney part is
                            // shown.
                            _boostCost = user.Shop.GetInstantObjectPrice(BoostTypeId.DailyQuest, (long)state.QuestId);
                            BoostCost.Set((int)(_boostCost.GoldMoney));
                        }
                    }
                    else
                    {
                        BeforeCompleted.Set(true);
                        InProgress.Set(false);
                    }
                    break;

                case QuestStateId.Completed:
                    // Raised on every Refresh that finds the quest Completed, not only when it
                    // first becomes Completed.
                    var handler = OnQuestCompleted;
                    if (handler != null)
                        handler(_kind);

                    ShowBoostButton.Set(false);
                    BeforeCompleted.Set(false);
                    break;
            }
            // The reward list is rebuilt on each refresh; with null bonuses the previous Items
            // stay as they were.
            if (state.Bonuses != null)
            {
                SetReward(state.Bonuses);
                return;
            }
        }

        /// <summary>
        /// Progress is elapsed time over total duration. Example: started at minute 0, deadline at
        /// minute 60, now at minute 15 gives 900 / 3600 = 0.25, with ProgressTimeLeft 2700 seconds.
        /// Returns early unless the quest is in progress and both times are known.
        /// </summary>
        private void RefreshProgress(UserReadContext user)
        {
            var state = _currentQuestStateRef.Get(user);
            if (state.StateId != QuestStateId.InProgress || state.TimeDeadline == null || state.TimeStarted == null)
                return;

            var timeLeft = state.TimeDeadline.Value - user.Normalization.Time;
            var timeBefore = state.TimeStarted.Value - user.Normalization.Time;
            var progress = (Math.Abs(timeBefore.TotalSeconds) / (state.TimeDeadline.Value - state.TimeStarted.Value).TotalSeconds);

            ProgressValue.Set((float)progress);
            ProgressTimeLeft.Set((float)timeLeft.TotalSeconds);
        }

        /// <summary>
        /// Entries come in the order Experience, Uranium, Titanite, Money, GoldMoney,
        /// BlackCrystals. Experience is added for any non-zero value, resources only when positive;
        /// if nothing qualifies, an empty list replaces Items.
        /// </summary>
        private void SetReward(QuestBonuses bonuses)
        {
            var rewardList = new List<DailyQuestRewardItemContext>();
            if (bonuses.Experience != 0)
                rewardList.Add(new DailyQuestRewardItemContext().Set(
                    DailyQuestRewardItemContext.RewardType.Experience, bonuses.Experience));

            if (bonuses.Resources != null)
            {
                if (bonuses.Resources.Uranium > 0)
                    rewardList.Add(new DailyQuestRewardItemContext().Set(
                        DailyQuestRewardItemContext.RewardType.Uranium, bonuses.Resources.Uranium));

                if (bonuses.Resources.Titanite > 0)
                    rewardList.Add(new DailyQuestRewardItemContext().Set(
                        DailyQuestRewardItemContext.RewardType.Titanite, bonuses.Resources.Titanite));

                if (bonuses.Resources.Money > 0)
                    rewardList.Add(new DailyQuestRewardItemContext().Set(
                        DailyQuestRewardItemContext.RewardType.Money, bonuses.Resources.Money));

                if (bonuses.Resources.GoldMoney > 0)
                    rewardList.Add(new DailyQuestRewardItemContext().Set(
                        DailyQuestRewardItemContext.RewardType.GoldMoney, bonuses.Resources.GoldMoney));

                if (bonuses.Resources.BlackCrystals > 0)
                    rewardList.Add(new DailyQuestRewardItemContext().Set(
                        DailyQuestRewardItemContext.RewardType.BlackCrystals, bonuses.Resources.BlackCrystals));
            }

            Items.Set(rewardList);
        }

        /// <summary>
        /// A missing deadline counts as not expired.
        /// </summary>
        private bool CheckProgressTimeExpired(UserReadContext user)
        {
            var state = _currentQuestStateRef.Get(user);
            return state.TimeDeadline != null && (state.TimeDeadline.Value - user.Normalization.Time).TotalSeconds <= 0;
        }

        #region Actions

        public void SetStartButtonEnabled(bool enabled)
        {
            StartButtonEnabled.Set(enabled);
        }

        /// <summary>
        /// OnRewardCollected fires only when the close command reports success.
        /// </summary>
        public void OnGetReward()
        {
            new CloseQuestCmd(_currentQuestStateRef, null).IfOk(cmd =>
            {
                var handler = OnRewardCollected;
                if (handler != null)
                    handler(_kind);
            }).Execute();
        }

        /// <summary>
        /// Uses the quest stored by Set. When the command starts, the event is raised and the
        /// context is marked dirty so it refreshes; the waiting view shown there is hidden again on
        /// finish or on error.
        /// </summary>
        public void OnStartQuest()
        {
            new StartQuestCmd(_curreQuest.Id).IfStarting(cmd =>
            {
                var handler = OnQuestStarted;
                if (handler != null)
                    handler(_kind);

                MarkAsDirty();

                // An active daily-quests wizard is closed once a quest is started.
                if (AppViewModel.MainScene.Context.Wizard.Utils.DailyQuestsWizardActive)
                    AppViewModel.MainScene.Context.Wizard.DisableCurrentWizard();

                AppViewModel.MainScene.ShowWaitingView();
            }).IfFinished(cmd =>
            {
                AppViewModel.MainScene.HideWaitingView();
            }).IfError(cmd =>
            {
                AppViewModel.MainScene.HideWaitingView();
            }).Execute();
        }

        /// <summary>
        /// On the paid path it stops if the funds check fails, otherwise asks for confirmation and
        /// buys the boost only on OK, using _boostCost from the last Refresh. Without ForceBoost,
        /// the boost form is opened for this quest state.
        /// </summary>
        public void OnBoostQuestProgress()
        {
            if (ForceBoost.Value)
            {
                bool isEnough = MiniBankHelper.CheckAndOpen(_boostCost);
                if (!isEnough)
                    return;
                AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, new PurchaseConfirmationContext.State
                {
                    Resources = _boostCost,
                    OnOkClick = () => { new BuyBoostCmd(BoostTypeId.DailyQuest, _currentQuestStateRef, null).Execute(); }
                });
            }
            else
                AppViewModel.Forms.Open(FormType.BoostForm,
                    new BoostContext.State
                        {
                            QuestStateRef = _currentQuestStateRef
                        });
        }

        #endregion
    }
}
