/*
 * Drives the daily quests form, which shows one tab of daily quests at a time: Daily, Alliance or
 * Vip. Enabling the form and every TabIndex change run SetTab, which maps the tab to a quest kind
 * and calls LoadQuests, while Refresh reloads the list and restarts the countdown that
 * RefreshOnNormalized later only updates. LoadQuests rebuilds Items for one kind but scans every
 * daily quest state to set per-kind counters, completion and progress flags, and picks the
 * black-market reset item for the shown tab. Each item gets callbacks back into this form that
 * reload or patch these flags when its quest starts, completes or pays out. All items share one
 * CloseQuestContext, which is created on enable and flushed on disable.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Gameplay.Vip;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Forms.BlackMarket.VIPItems;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Forms.Embassy;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Base.Popups.BuyAndUseItemPopup;
using Assets.ViewModel.Forms.DailyQuests;

namespace Assets.ViewModel.Base.Forms.DailyQuests
{
    public class DailyQuestsContext : FormContext<DailyQuestsContext.State>
	{
		public class State
		{
			/// <summary>
			/// Kind of the shown tab. SetTab writes it from TabIndex and Refresh writes it back, so
			/// tab index 0 maps to the kind whose value is 1.
			/// </summary>
			public DailyQuestKind Type = DailyQuestKind.Daily;
		}

        public readonly ContextList<DailyQuestItemContext> Items = new ContextList<DailyQuestItemContext>();
        public readonly BoolProperty VipsEnabled = new BoolProperty();
        public readonly BoolProperty CompletedPersonalQuests = new BoolProperty();
        public readonly BoolProperty CompletedCommonQuests = new BoolProperty();
        public readonly BoolProperty CompletedVipQuests = new BoolProperty();
        public readonly BoolProperty ShowPersonalQuestProgress = new BoolProperty();
        public readonly BoolProperty ShowCommonQuestProgress = new BoolProperty();
        public readonly BoolProperty ShowVipQuestProgress = new BoolProperty();
        public readonly BoolProperty NoDailyQuests = new BoolProperty();
        public readonly BoolProperty DisableRestDailyUI = new BoolProperty();
        public readonly BoolProperty HasDailyResetItems = new BoolProperty();
        public readonly IntProperty PersonalQuestsCount = new IntProperty();
        public readonly IntProperty CommonQuestsCount = new IntProperty();
        public readonly IntProperty VipQuestsCount = new IntProperty();
        public readonly IntProperty TabIndex = new IntProperty();
        public readonly StringProperty Time = new StringProperty();
        public readonly StringProperty TimerTitle = new StringProperty();
        public readonly StringProperty VipTitle = new StringProperty();
        public readonly BoolProperty CameraPositionReset = new BoolProperty();
        public readonly BoolProperty ShowAlert = new BoolProperty();

        /// <summary>
        /// Set during a LoadQuests scan once an in-progress quest of the loaded kind is met, and
        /// cleared when the load ends.
        /// </summary>
        private bool _someQuestInProgress;
        /// <summary>
        /// True when the last load found no quest states and no DailyQuestData; SetTimer then
        /// leaves Time unchanged.
        /// </summary>
        private bool _noQuests;
        /// <summary>
        /// Result of CheckCompletedDailyQuestsAmount at the last Refresh; when true the timer text
        /// is cleared and the timer title switches.
        /// </summary>
        private bool _completedQuestsLimitReached;
        /// <summary>
        /// Reset item picked for the shown tab by LoadQuests; while it is null the reset click does
        /// nothing and DisableRestDailyUI stays false.
        /// </summary>
        private BlackMarketItem _blackMarketItem;
        /// <summary>
        /// Handed to every item built in LoadQuests; created in OnEnabled, so it is null before the
        /// form is first enabled.
        /// </summary>
        private CloseQuestContext _closeQuestsContext;
        /// <summary>
        /// Kind last chosen by SetTab; Refresh prefers it over the kind derived from TabIndex, and
        /// it is null until SetTab first runs.
        /// </summary>
        private DailyQuestKind? _currentTab;
        /// <summary>
        /// Cached countdown target; Refresh clears it so the next SetTimer recomputes it, while
        /// normalization updates reuse it.
        /// </summary>
        private DateTime? _nextRefreshTime;

        /// <summary>
        /// Hooking SetTab to TabIndex.OnChange makes every tab switch reload quests; VipsEnabled is
        /// read only here and gates the Vip tab in SetTab.
        /// </summary>
        protected override void Initialize(UserReadContext user)
        {
            HelpText.Set("controls-wizardPopup-dailyQuests");
            TitleText.Set(Localizer.Instance.Localize("forms-dailyQuestsForm-formTitle"));
            TabIndex.OnChange += SetTab;
            VipsEnabled.Set(VipWrapper.VipFeatureEnabled(user));
        }

		/// <summary>
		/// The CloseQuestContext must exist before SetTab, because LoadQuests hands it to each item
		/// it builds.
		/// </summary>
		protected override void OnEnabled()
		{
            _closeQuestsContext = new CloseQuestContext();
            SetTab();
		}

		protected override void OnDisabled()
		{
            _closeQuestsContext.Flush();
		}

		/// <summary>
		/// Enables the subscriptions for daily quest list changes, quest state changes and user
		/// normalization.
		/// </summary>
		protected override void Subscribe(UserReadContext user)
		{
		    Subscriber.Enable(user.Quests.DailyQuestsChanged);
		    Subscriber.Enable(user.Quests.StatesChanged);
		    Subscriber.EnableOnNormalized(user);
		}

	    /// <summary>
	    /// Each model read uses its own UserReadContext, disposed right after the load. Example:
	    /// TabIndex 2 gives kind value 3 (Vip); with VipsEnabled false the method returns before
	    /// loading, so Items and VipTitle keep the previous tab's values even though the stored
	    /// kind is already Vip.
	    /// </summary>
	    private void SetTab()
        {
            // The kind is stored before loading because LoadQuests picks the reset item from
            // CurrentState.Type.
            CurrentState.Type = (DailyQuestKind)(TabIndex.Value + 1);
	        _currentTab = CurrentState.Type;
            switch (CurrentState.Type)
            {
                case DailyQuestKind.Daily:
	                using (UserReadContext user = AppModel.ReadUser())
                        LoadQuests(user, DailyQuestKind.Daily);
	                // The Daily tab has no prerequisite, so an alert left over from the Alliance
	                // or Vip tab is hidden.
	                ShowAlert.Set(false);
                    break;
                case DailyQuestKind.Alliance:
	                using (UserReadContext user = AppModel.ReadUser())
                        TryShowAllianceTab(user);
                    break;
                case DailyQuestKind.Vip:

                    if (!VipsEnabled.Value)
                        return;

	                using (UserReadContext user = AppModel.ReadUser())
                        TryShowVipTab(user);
                    break;
            }

            // Read again from TabIndex; for Vip this gives an empty title through GetVipTitle.
            DailyQuestKind dailyQuestKind = (DailyQuestKind)(TabIndex.Value + 1);
            VipTitle.Set(GetVipTitle(dailyQuestKind));
        }

		/// <summary>
		/// Writing the stored kind back to TabIndex may also run SetTab through OnChange; the list
		/// then reloads for _currentTab when it is set. The completed-quests limit is checked after
		/// loading and chooses the timer title, and the cached target is cleared so SetTimer
		/// recomputes it from fresh data.
		/// </summary>
		protected override void Refresh(UserReadContext user)
		{
			TabIndex.Set((int)CurrentState.Type - 1);
            DailyQuestKind dailyQuestKind = (DailyQuestKind)(TabIndex.Value + 1);
            LoadQuests(user, _currentTab ?? dailyQuestKind);
            VipTitle.Set(GetVipTitle(_currentTab ?? dailyQuestKind));
            _completedQuestsLimitReached = user.Quests.CheckCompletedDailyQuestsAmount();

            string timerTitle = !_completedQuestsLimitReached ? Localizer.Instance.Localize("forms-dailyQuestsForm-timeDurationText") : Localizer.Instance.Localize("forms-dailyQuestsForm-completedQuestsLimitReached");
            TimerTitle.Set(timerTitle);
            _nextRefreshTime = null;
            SetTimer(user);
        }

	    /// <summary>
	    /// Only the countdown changes here; quests are not reloaded.
	    /// </summary>
	    protected override void RefreshOnNormalized(UserReadContext user)
	    {
	        SetTimer(user);
	    }

	    private void SetTimer(UserReadContext user)
        {
            // With no quests, Time keeps whatever text it had.
            if (_noQuests)
                return;

            if (_completedQuestsLimitReached)
            {
                Time.Set(string.Empty);
                return;
            }

            // Without DailyQuestData the target falls back to the next midnight of normalized
            // time. Example: at 22:30 the target is 00:00 the next day, giving a 1:30 countdown.
            if (_nextRefreshTime == null)
                _nextRefreshTime = user.Quests.DailyQuestData != null ? user.Quests.GetNextDailyQuestsTime() : user.Normalization.Time.Date.AddDays(1);

            TimeSpan timeLeft = (TimeSpan) (_nextRefreshTime - user.Normalization.Time);
            // A target already passed shows an empty string instead of a negative duration.
            string time = timeLeft.TotalSeconds < 0 ? string.Empty : FormatHelper.GetDateTimeString(timeLeft, DateFormatModes.Full, true, false, false, false);
            Time.Set(time);
        }

        /// <summary>
        /// The list loads even without an active VIP state; ShowAlert then lets the view offer
        /// AlertAction.
        /// </summary>
        private void TryShowVipTab(UserReadContext user)
        {
            LoadQuests(user, DailyQuestKind.Vip);
            ShowAlert.Set(user.Vip.ActiveState == null);
        }

        /// <summary>
        /// The list loads even outside an alliance; ShowAlert then lets the view offer AlertAction.
        /// </summary>
        private void TryShowAllianceTab(UserReadContext user)
        {
            LoadQuests(user, DailyQuestKind.Alliance);
            ShowAlert.Set(!user.Alliance.HasAlliance);
        }

		/// <summary>
		/// Every daily quest state is scanned to count New quests and to note in-progress and
		/// completed ones per kind, but only states of the requested kind become items. On the
		/// early no-quests return Items is left empty and the counters and flags keep their old
		/// values.
		/// </summary>
		private void LoadQuests(UserReadContext user, DailyQuestKind kind)
		{
		    Items.Clear();
            int personalQuestsCount = 0;
            int commonQuestsCount = 0;
            int vipQuestsCount = 0;

	        var questsStates = user.Quests.GetDailyQuests().ToList();
           
            bool personalQuestInProgres = false;
            bool commonQuestInProgres = false;
            bool vipQuestInProgres = false;

            // No states while DailyQuestData is present still counts as having quests, which leads
            // to an empty list with NoDailyQuests true.
            _noQuests = questsStates.Count == 0 && user.Quests.DailyQuestData == null;

            if (_noQuests)
                return;

            // Completed flags are cleared first because the scan only ever sets them to true.
            ResetFlags();

            // Select is deferred, so the counting inside this selector happens when Items.Set
            // enumerates it, which has to come before the counters are read below.
            Items.Set(questsStates.Select(questState =>
                {
                    DailyQuestItemContext.State result = new DailyQuestItemContext.State();
                    // The state's PrototypeId minus 180000 is matched against QuestId. States
                    // without a description are dropped and not counted, and SingleOrDefault
                    // throws if two descriptions share the id.
                    DailyQuestDescription questDescription = StaticData.Current.DailyQuestData.QuestDescriptions.SingleOrDefault(q => q.QuestId == questState.PrototypeId - 180000);
                    if (questDescription == null)
                    {
                        return null;
                    }
                    DailyQuestKind questKind = questDescription.Kind;
                    switch (questKind)
                    {
                        case DailyQuestKind.Daily:
                        {
                            switch (questState.StateId)
                            {
                                case QuestStateId.New:
                                    personalQuestsCount++;
                                    break;
                                case QuestStateId.InProgress:
                                    personalQuestInProgres = true;
                                    break;
                                case QuestStateId.Completed:
                                    CompletedPersonalQuests.Set(true);
                                    break;
                            }
                            break;
                        }
                        case DailyQuestKind.Alliance:
                        {
                            switch (questState.StateId)
                            {
                                case QuestStateId.New:
                                {
                                    // New alliance quests are counted only for alliance members.
                                    if (user.Alliance.HasAlliance)
                                        commonQuestsCount++;
                                    break;
                                }
                                case QuestStateId.InProgress:
                                    commonQuestInProgres = true;
                                    break;
                                case QuestStateId.Completed:
                                    CompletedCommonQuests.Set(true);
                                    break;
                            }
                            break;
                        }
                        case DailyQuestKind.Vip:
                        {
                            switch (questState.StateId)
                            {
                                case QuestStateId.New:
                                {
                                    // New Vip quests are counted only while a VIP state is active.
                                    if (user.Vip.ActiveState != null)
                                        vipQuestsCount++;
                                    break;
                                }
                                case QuestStateId.InProgress:
                                    vipQuestInProgres = true;
                                    break;
                                case QuestStateId.Completed:
                                    CompletedVipQuests.Set(true);
                                    break;
                            }
                            break;
                        }
                    }
                    // The kind filter runs after the counting switch, so the counters cover every
                    // kind and not just the loaded tab.
                    if (questDescription.Kind != kind)
                        return null;
                    if (questState.StateId == QuestStateId.InProgress)
                        _someQuestInProgress = true;

                    result.CloseQuestContext = _closeQuestsContext;
                    result.Description = questDescription;
                    result.StateRef = new UserRef<QuestState>(user, questState);
                    result.Quest = user.Quests[questState.QuestId];
                    // A New quest gets an enabled start button only if no in-progress quest of
                    // this kind was met earlier in the scan.
                    result.StartButtonEnabled = questState.StateId == QuestStateId.New && !_someQuestInProgress;
                    result.OnQuestStarted = OnQuestStarted;

                    // Completed quests get no completion callback.
                    if (questState.StateId != QuestStateId.Completed)
                        result.OnQuestCompleted = OnQuestCompleted;
                    
                    result.OnRewardCollected = OnRewardCollected;

                    return result;
                }).Where(i => i != null));

			NoDailyQuests.Set(Items.Count == 0);
		    PersonalQuestsCount.Set(personalQuestsCount);
            CommonQuestsCount.Set(commonQuestsCount);
            VipQuestsCount.Set(vipQuestsCount);

            // Progress shows only when a quest of that kind is in progress and none of that kind
            // is completed.
            ShowPersonalQuestProgress.Set(personalQuestInProgres && !CompletedPersonalQuests.Value);
            ShowCommonQuestProgress.Set(commonQuestInProgres && !CompletedCommonQuests.Value);
            ShowVipQuestProgress.Set(vipQuestInProgres && !CompletedVipQuests.Value);

            int itemsCount = 0;
            // The reset item follows CurrentState.Type, not the kind argument, so a reload run for
            // another kind still uses the shown tab's item.
            switch (CurrentState.Type)
            {
                case DailyQuestKind.Daily:
                    _blackMarketItem = StaticData.Current.BlackMarketData.GetType(10002);
                    if (_blackMarketItem != null)
                        itemsCount = user.BlackMarket.GetItemsCount(_blackMarketItem.Id);
                    break;
                case DailyQuestKind.Alliance:
                    _blackMarketItem = StaticData.Current.BlackMarketData.GetType(10003);
                    if (_blackMarketItem != null)
                        itemsCount = user.BlackMarket.GetItemsCount(_blackMarketItem.Id);
                    break;
                case DailyQuestKind.Vip:
                    // For Vip, type 10054 is tried before 10004, and the owned count adds the
                    // chosen item's count to the count of id 10004.
                    _blackMarketItem = StaticData.Current.BlackMarketData.GetType(10054) ?? StaticData.Current.BlackMarketData.GetType(10004);
                    if (_blackMarketItem != null)
			            itemsCount = user.BlackMarket.GetItemsCount(_blackMarketItem.Id) + user.BlackMarket.GetItemsCount(10004);
                    break;
            }

            // True only when the ResetDailyEnabled feature is on and a reset item was found.
            DisableRestDailyUI.Set(AppModel.Settings.Features.ResetDailyEnabled && _blackMarketItem != null);
           
            // Cleared so the next load starts its in-progress tracking afresh.
            _someQuestInProgress = false;
            HasDailyResetItems.Set(itemsCount > 0);
		}

	    /// <summary>
	    /// The counter for the started kind drops at once, then LoadQuests recounts from the model
	    /// and overwrites it, unless that load finds no quests and returns early.
	    /// </summary>
	    private void OnQuestStarted(DailyQuestKind kind)
	    {
	        switch (kind)
	        {
                case DailyQuestKind.Daily:
	            {
	                PersonalQuestsCount.Set(PersonalQuestsCount.Value - 1);
                    break;
	            }
	            case DailyQuestKind.Alliance:
	            {
	                CommonQuestsCount.Set(CommonQuestsCount.Value - 1);
                    break;
	            }
	            case DailyQuestKind.Vip:
	            {
	                VipQuestsCount.Set(VipQuestsCount.Value - 1);
                    break;
	            }
	        }

	        // Runs in the start command's notification, while its edit context is open.
	        using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
	            LoadQuests(user, kind);
	    }

	    /// <summary>
	    /// Vip and any other kind get an empty title.
	    /// </summary>
	    private static string GetVipTitle(DailyQuestKind dailyQuestKind)
        {
            switch (dailyQuestKind)
            {
                case DailyQuestKind.Daily:
                    return Localizer.Instance.Localize("forms-dailyQuestsForm-vipBonusForPersonalQuest");
                case DailyQuestKind.Alliance:
                    return Localizer.Instance.Localize("forms-dailyQuestsForm-vipBonusForAllianceQuest");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Nothing happens without a reset item or while QuestsHelper reports updating as locked
        /// for that item's quest kind. The used-reset count is checked against the settings limit
        /// first, then the free slots. Example: with a maximum of 5 for the tab and VIP level and 5
        /// items shown, the full-list message opens instead of the buy popup.
        /// </summary>
        protected void OnResetDailyQuestClick()
        {
            if (_blackMarketItem == null || QuestsHelper.CheckDailyQuestsUpdatingLock(_blackMarketItem.ResetDaily.DailyQuestKind))
                return;

            int resetDailyQuestCount;
            int vipLevel;
            using (UserReadContext user = AppModel.ReadUser())
            {
                resetDailyQuestCount = user.BlackMarket.ResetDailyQuestCount;
                // Level 0 stands for no active VIP when the maximum quest count is looked up.
                vipLevel = user.Vip.ActiveState == null ? 0 : user.Vip.VipLevel;
            }

            if (resetDailyQuestCount < AppModel.Settings.Features.BlackMarket.UsedBlackMarketItemResetDailyLimit)
            {
                int maxQuestCount = QuestsHelper.GetMaxDailyQuestsByKindAndVip(CurrentState.Type, vipLevel);
                if (maxQuestCount > Items.Count)
                {
                    AppViewModel.Popups.Open(PopupType.BuyAndUseItemPopup,
                        BuyAndUseItemParamsBuilder.Build(_blackMarketItem.ResetDaily.DailyQuestKind));
                }
                else
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-dailyQuestsForm-fullDailyQuestAlert"));
                }
            }
            else
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-dailyQuestsForm-limitExceededDailyQuestAlert"));
            }
        }

        /// <summary>
        /// Start buttons on every listed item are re-enabled, lifting the block LoadQuests sets
        /// while a quest is in progress; then the kind is marked completed and its progress is
        /// hidden.
        /// </summary>
        private void OnQuestCompleted(DailyQuestKind kind)
	    {
	        foreach (DailyQuestItemContext questItemContext in Items)
	            questItemContext.SetStartButtonEnabled(true);

	        switch (kind)
	        {
                case DailyQuestKind.Daily:
                {
                    CompletedPersonalQuests.Set(true);
                    ShowPersonalQuestProgress.Set(false);
                    break;
                }
                case DailyQuestKind.Alliance:
                {
                    ShowCommonQuestProgress.Set(false);
                    CompletedCommonQuests.Set(true);
                    break;
                }
                case DailyQuestKind.Vip:
                {
                    ShowVipQuestProgress.Set(false);
                    CompletedVipQuests.Set(true);
                    break;
                }
	        }
	    }

	    /// <summary>
	    /// Reloads so the quest's new state and the counters are shown.
	    /// </summary>
	    private void OnRewardCollected(DailyQuestKind kind)
	    {
            using (UserReadContext user = AppModel.ReadUser())
	            LoadQuests(user, kind);
	    }

	    /// <summary>
	    /// Flipping CameraPositionReset always changes its value, so anything bound to it sees
	    /// every load.
	    /// </summary>
	    private void ResetFlags()
        {
            CompletedPersonalQuests.Set(false);
            CompletedCommonQuests.Set(false);
            CompletedVipQuests.Set(false);
            CameraPositionReset.Set(!CameraPositionReset.Value);
        }

        /// <summary>
        /// Daily has no alert action; Alliance opens the Embassy form on its alliances tab, and Vip
        /// opens the black market with whether the user already owns a VIP activator item.
        /// </summary>
        protected void AlertAction()
        {
            if (CurrentState.Type == DailyQuestKind.Alliance)
                AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State{TabToOpen = EmbassyContext.Tab.Alliances});
            else if (CurrentState.Type == DailyQuestKind.Vip)
            {
                using (UserReadContext user = AppModel.ReadUser())
                    VipItemsHelper.OpenBlackMarket(user.BlackMarket.HasVipActivatorItem());
            }
        }
	}
}
