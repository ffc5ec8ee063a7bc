/*
 * Drives one entry of a daily quest list. Set copies a State into private fields and into the
 * display properties. Refresh then maps the quest's state to StateIndex, the duration text and the
 * rewards. While the quest is in progress and its deadline is still ahead, per-tick refresh keeps
 * the countdown current and switches the entry to a waiting state once the deadline passes. The
 * view calls OnGetReward, OnStartQuest and OnBoostQuestProgress, which act through a
 * CloseQuestContext shared with the caller, through commands and through forms. Set must run
 * before any refresh or subscription, because those read the stored quest state reference.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;
using System;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using DateFormatModes = Assets.ViewModel.Base.Common.Misc.DateFormatModes;
using MiniBankHelper = Assets.ViewModel.Base.Common.Misc.MiniBankHelper;

namespace Assets.ViewModel.Base.Forms.DailyQuests
{
    /// <summary>
    /// Every refresh path resolves the quest state anew from the user through _currentQuestStateRef
    /// and holds no copy of that state.
    /// </summary>
    public class DailyQuestItemContext : RefreshableContext, ISettableContext<DailyQuestItemContext.State>
    {
        /// <summary>
        /// Holds everything Set needs in one object. The three callbacks are invoked with this
        /// item's DailyQuestKind.
        /// </summary>
        public class State
        {
            public bool StartButtonEnabled { get; set; }
            public DailyQuestDescription Description;
            public UserRef<QuestState> StateRef;
            public Quest Quest;
            public CloseQuestContext CloseQuestContext;
            public Action<DailyQuestKind> OnQuestStarted;
            public Action<DailyQuestKind> OnQuestCompleted;
            public Action<DailyQuestKind> OnRewardCollected;
        }

        #region Дисплейные поля/Interaction with View

        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty Time = new StringProperty();
        public readonly StringProperty Difficulty = new StringProperty();
        public readonly StringProperty ProgressFormatedTime = new StringProperty();
        public readonly FloatProperty ProgressValue = new FloatProperty();
        public readonly FloatProperty ProgressTimeLeft = new FloatProperty();
        public readonly StringProperty WaitingText = new StringProperty();

        public readonly IntProperty QuestType = new IntProperty();
        public readonly IntProperty DifficultyIndex = new IntProperty();
        public readonly ContextList<TrophyItemMiniContext> Rewards = new ContextList<TrophyItemMiniContext>();
        public readonly BoolProperty StartButtonEnabled = new BoolProperty();

        /// <summary>
        /// The ordinals 0 to 3 are the values written to StateIndex. Refresh writes 0, 1 and 3 as
        /// literals, so reordering these members would change what those literals mean.
        /// </summary>
        public enum CurrentStateEnum
        {
            New,
            InProgress,
            BeforeComplete,
            Completed
        }

        /// <summary>
        /// Takes 0 (New), 1 (InProgress), 2 (waiting, through StartWaitingState) or 3 (Completed).
        /// </summary>
        public readonly IntProperty StateIndex = new IntProperty();

        public readonly StringProperty BoostCost = new StringProperty();
        public readonly BoolProperty HasBoostItems = new BoolProperty();
       
        public Action<DailyQuestKind> OnQuestStarted;
        public Action<DailyQuestKind> OnQuestCompleted;
        public Action<DailyQuestKind> OnRewardCollected;

        #endregion

        private UserRef<QuestState> _currentQuestStateRef;
        private Quest _curreQuest;
        private DailyQuestKind _kind;
        /// <summary>
        /// Filled only when the user has no time boost items, and read by OnBoostQuestProgress as
        /// the purchase price.
        /// </summary>
        private Resources _boostCost;
        private CloseQuestContext _closeQuestContext;

        public DailyQuestItemContext()
        {
        }

        #region Контекст/Context

        /// <summary>
        /// Replaces all three callbacks, so a null in the State clears the matching callback.
        /// </summary>
        public void Set(State state)
        {
            SetParams(state.Description, state.StateRef, state.Quest, state.CloseQuestContext);
            SetStartButtonEnabled(state.StartButtonEnabled);
            OnQuestStarted = state.OnQuestStarted;
            OnQuestCompleted = state.OnQuestCompleted;
            OnRewardCollected = state.OnRewardCollected;
        }

        #region Params

        /// <summary>
        /// Both indices are shifted down by one: a rareness with numeric value 1 gives
        /// DifficultyIndex 0, and DailyQuestTypeId 3 gives QuestType 2. A rareness that matches no
        /// case leaves Difficulty with its previous text.
        /// </summary>
        private void SetParams(DailyQuestDescription description, UserRef<QuestState> stateRef, Quest quest, CloseQuestContext closeQuestContext)
        {
            _currentQuestStateRef = stateRef;
            _curreQuest = quest;
            _kind = description.Kind;
            _closeQuestContext = closeQuestContext;

            Title.Set(description.Name);
            DifficultyIndex.Set((int)description.Rareness - 1);
            QuestType.Set(description.DailyQuestTypeId - 1);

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

        #endregion

        #endregion

        #region Реализация/Implementation

        #region Normalization subscribtion
        protected override void Subscribe(UserReadContext user)
        {
            // Only changes to this item's own quest state trigger a refresh.
            Subscriber.Enable(user.Quests.QuestStateChanged, _currentQuestStateRef.Get(user));
        }

        /// <summary>
        /// Runs on each normalization tick after Refresh has enabled it for an in-progress quest.
        /// For example, a deadline 90 s ahead shows a formatted 90 s. At 0 s or less, ticks stop
        /// and the entry switches to waiting. A quest without a deadline changes nothing.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            QuestState quest = _currentQuestStateRef.Get(user);
            if (!quest.TimeDeadline.HasValue) return;
            TimeSpan span = quest.TimeDeadline.Value - user.Normalization.Time;
            double timeLeftInSec = span.TotalSeconds;
            //Нельзя сравнивать с -1 , кажется что если оставлось всего 0,4 секунд отображться 0
            if (timeLeftInSec > 0)
            {
                ProgressFormatedTime.Set(FormatHelper.GetDateTimeString(span, DateFormatModes.Full, false, false, false));
            }
            else
            {
                Subscriber.DisableOnNormalized();
                StartWaitingState("controls-dailyQuestListItem-deforeQuestCompleted");
            }
        }
        #endregion

        /// <summary>
        /// The Completed case invokes OnQuestCompleted on every refresh while the quest stays
        /// completed, not only on the transition.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            var currentQuestState = _currentQuestStateRef.Get(user);
            switch (currentQuestState.StateId)
            {
                case QuestStateId.New:
                    StateIndex.Set(0);
                    break;
                case QuestStateId.InProgress:
                    // StateIndex may be overwritten to 2 by the expiry check just below.
                    StateIndex.Set(1);
                    //проверяем просрочен ли квест хардом через таймер
                    if (CheckProgressTimeExpired(user))
                    {
                        // The deadline has already passed, so per-tick refresh is not enabled and
                        // progress is not recalculated.
                        StartWaitingState("controls-dailyQuestListItem-deforeQuestCompleted");
                    }
                    //если еще есть таймер - продолжаем проверку таймера
                    else
                    {
                        Subscriber.EnableOnNormalized(user);
                        RefreshProgress(user);
                        UpdateBoostInfo(user, currentQuestState);
                    }
                    break;
                case QuestStateId.Completed:
                    StateIndex.Set(3);
                    OnQuestCompleted?.Invoke(_kind);
                    StopWaitingState();
                    break;
            }

            // Shows the planned duration from the first completion entry, so Completions must have
            // at least one element.
            Time.Set(FormatHelper.GetDateTimeString(TimeSpan.FromMinutes(currentQuestState.Completions[0].Daily.DurationMinutes), DateFormatModes.Full, false, false, false));
            Rewards.Set(user, TrophiesHelper.GetTrophyItemContexts(user, currentQuestState.Bonuses));
        }


        #region Progress

        /// <summary>
        /// Progress is the elapsed share of the start-to-deadline window. With a 600 s window and
        /// 150 s left, the result is 1 - 150/600 = 0.75. The method exits without changes unless
        /// the quest is in progress and has both a start time and a deadline.
        /// </summary>
        private void RefreshProgress(UserReadContext user)
        {
            QuestState currentQuestState = _currentQuestStateRef.Get(user);

            if (currentQuestState.StateId != QuestStateId.InProgress
                || !currentQuestState.TimeDeadline.HasValue
                || !currentQuestState.TimeStarted.HasValue)
                return;

            double timeLeftInSec;
            double fullTimeInSec;
            double progress;
            TimeSpan span = currentQuestState.TimeDeadline.Value - user.Normalization.Time;
            timeLeftInSec = span.TotalSeconds;
            fullTimeInSec = (currentQuestState.TimeDeadline.Value - currentQuestState.TimeStarted.Value).TotalSeconds;
            progress = 1 - timeLeftInSec / fullTimeInSec;

            ProgressValue.Set((float)progress);

            ProgressTimeLeft.Set((float)timeLeftInSec);
        }

        #endregion


        #region Progress Timer

        /// <summary>
        /// Returns false when there is no deadline. The deadline counts as expired at exactly 0 s
        /// left, which matches the &gt; 0 test in RefreshOnNormalized.
        /// </summary>
        private bool CheckProgressTimeExpired(UserReadContext user)
        {
            QuestState currentQuestState = _currentQuestStateRef.Get(user);
            return currentQuestState.TimeDeadline.HasValue && (currentQuestState.TimeDeadline.Value - user.Normalization.Time).TotalSeconds <= 0;
        }
        #endregion

        public void SetStartButtonEnabled(bool enabled)
        {
            StartButtonEnabled.Set(enabled);
        }


        #region Прочее Other

        /// <summary>
        /// Sets StateIndex to 2 (BeforeComplete) and shows the localized waiting text for the given
        /// key.
        /// </summary>
        private void StartWaitingState(string textLocalizationKey)
        {
            StateIndex.Set((int)CurrentStateEnum.BeforeComplete);
            WaitingText.SetLocalizedValue(textLocalizationKey);
        }

        private void StopWaitingState()
        {
            StateIndex.Set((int)CurrentStateEnum.Completed);
        }

        /// <summary>
        /// Decides how a boost is offered. Owned time boost items take precedence, and in that case
        /// the price is not fetched and _boostCost keeps its earlier value. Otherwise the instant
        /// price for this quest is fetched and its gold part is shown, truncated to an int.
        /// </summary>
        private void UpdateBoostInfo(UserReadContext user, QuestState currentQuestState)
        {
            var hasTimeBoostItems = BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems);
            if (hasTimeBoostItems)
            {
                HasBoostItems.Set(true);
            }
            else
            {
                _boostCost = user.Shop.GetInstantObjectPrice(BoostTypeId.DailyQuest, currentQuestState.QuestId);
                BoostCost.Set((int)_boostCost.GoldMoney);
                HasBoostItems.Set(false);
            }
        }
        #endregion

        #endregion

        #region Взаимодействие с View/Interaction with View

        /// <summary>
        /// Only queues the quest on the shared close context, with null as the second argument. The
        /// batch is sent when someone flushes it, for example OnStartQuest.
        /// </summary>
        public void OnGetReward()
        {
            _closeQuestContext.AddQuest(_currentQuestStateRef, null);
            OnRewardCollected?.Invoke(_kind);
        }

        public void OnStartQuest()
        {
            // Sends pending reward closes before the start command, so they are processed first.
            _closeQuestContext.Flush();

            // The UI is blocked while the command runs. On start, the callback fires and the item
            // is marked dirty so that the next refresh reads the new quest state.
            var cmd = new StartQuestCmd(_curreQuest.Id);
            cmd
                .BlockUi()
                .IfStarting((mdl) =>
                {
                    OnQuestStarted?.Invoke(_kind);
                    MarkAsDirty();
                })
                .Execute();
        }

        /// <summary>
        /// Relies on HasBoostItems and _boostCost as set by the last in-progress Refresh. With
        /// boost items it opens the boost form; otherwise it asks for purchase validation and runs
        /// BuyDailyBoostCmd on confirmation.
        /// </summary>
        public void OnBoostQuestProgress()
        {
            if (HasBoostItems.Value)
                AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State { QuestStateRef = _currentQuestStateRef });
            else
                MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
                {
                    Price = _boostCost,
                    OnOkCallback = new BuyDailyBoostCmd(_currentQuestStateRef).Execute,
                });
        }

        #endregion
    }
}
