/*
 * Drives the three-tab black market troops form: it tracks which tab is open, enables only that
 * tab's child context, and shows how many purchases remain today or when buying reopens. A State
 * passed to Set marks the context dirty. Refresh turns that state into a TabIndex value, and
 * TabIndexOnChange switches the active child and recomputes the limit text. Crossing the daily
 * limit in either direction resubscribes, so normalization events are listened to only while the
 * limit is reached; RefreshOnNormalized then updates the countdown text.
 */
using System;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Forms.BlackMarket
{
    public class BlackMarketTroopsContext : RefreshableContext
    {
        /// <summary>
        /// Member order fixes the int values 0, 1 and 2 that TabIndex stores and casts back.
        /// </summary>
        public enum Tab
        {
            Strategy,
            Attacking,
            Defensive,
        }

        /// <summary>
        /// Defaults to the Attacking tab when no state was given. ScrollToSceneObjectTypeId only
        /// takes part in the change check in Set here.
        /// </summary>
        public class State
        {
            public Tab TabToOpen = Tab.Attacking;
            public int ScrollToSceneObjectTypeId;
        }

        private IContext _currentTab;
        private State _currentState;
        /// <summary>
        /// True while the remaining purchase count for the open tab is exactly zero; Subscribe
        /// reads it to decide whether to listen for normalization.
        /// </summary>
        private bool _isLimitReached;
        public readonly StringProperty StrategyTabName = new StringProperty();
        public readonly StringProperty AttackingTabName = new StringProperty();
        public readonly StringProperty DefensiveTabName = new StringProperty();

        public readonly BlackMarketStrategyTroopsTabContext Strategy = new BlackMarketStrategyTroopsTabContext();
        public readonly BlackMarketTroopsTabContext Attacking = new BlackMarketTroopsTabContext(Tab.Attacking);
        public readonly BlackMarketTroopsTabContext Defensive = new BlackMarketTroopsTabContext(Tab.Defensive);

        public readonly StringProperty AvailableAmount = new StringProperty();

        public readonly IntProperty TabIndex = new IntProperty();

        protected override void Initialize(UserReadContext user)
        {
            TabIndex.OnChange += TabIndexOnChange;

            if (AppModel.IsActive == false)
            {
                MarkAsDirty();
            }
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Troops.OnTroopsChanged);
            Subscriber.Enable(user.Experience.OnLevelChanged);
            // Normalization events matter only while a countdown is shown, so this subscription
            // exists only in the limit-reached state.
            if (_isLimitReached)
            {
                Subscriber.EnableOnNormalized(user);
            }
        }

        private void CheckEmptyState()
        {
            if (_currentState == null)
            {
                _currentState = new State();
            }
        }

        public BlackMarketTroopsContext Set(State state)
        {
            // The new state is compared with the current one before it is assigned. A null state on
            // either side marks the context dirty.
            if (_currentState == null || state == null || _currentState.TabToOpen != state.TabToOpen ||
                _currentState.ScrollToSceneObjectTypeId != state.ScrollToSceneObjectTypeId)
            {
                MarkAsDirty();
            }
            _currentState = state;
            return this;
        }

        /// <summary>
        /// Recomputes only the limit text for the open tab. Attacking and Defensive share one daily
        /// limit, while Strategy has its own.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            switch (_currentState.TabToOpen)
            {
                case Tab.Strategy:
                    SetStrategyTroopsLimit(user);
                    break;
                case Tab.Attacking:
                    SetTroopsLimit(user);
                    break;
                case Tab.Defensive:
                    SetTroopsLimit(user);
                    break;
                default:
                    throw new InvalidOperationException("Tab doesn't exists");
            }
        }

        protected override void Refresh(UserReadContext user)
        {
            // Static data is required only while the app model is active. CheckEmptyState then
            // supplies a default State if Set was never called.
            if (AppModel.IsActive && StaticData.Current == null)
            {
                throw new InvalidOperationException("Cannot init BlackMarketTroops without StaticData");
            }
            CheckEmptyState();

            var newTabIndex = (int)_currentState.TabToOpen;
            // Setting a different index goes through the OnChange handler attached in Initialize.
            // An unchanged index would not, so the handler is called directly to still switch the
            // tab and rebuild the limit text.
            if (newTabIndex != TabIndex)
            {
                TabIndex.Set(newTabIndex);
            }
            else
            {
                TabIndexOnChange();
            }
        }

        private void TabIndexOnChange()
        {
            var tab = (Tab)TabIndex.Value;
            // Writing the tab back keeps the State in step when the view changes TabIndex itself.
            _currentState.TabToOpen = tab;
            if (_currentTab != null)
            {
                _currentTab.Disable();
            }

            // The user read context is disposed at the end of this block, before the new tab is
            // enabled.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                switch (tab)
                {
                    case Tab.Strategy:
                        SetStrategyTroopsLimit(user);
                        _currentTab = Strategy;
                        break;
                    case Tab.Attacking:
                        SetTroopsLimit(user);
                        _currentTab = Attacking;
                        break;
                    case Tab.Defensive:
                        SetTroopsLimit(user);
                        _currentTab = Defensive;
                        break;
                    default:
                        // An index outside 0 to 2 has no tab and throws.
                        throw new InvalidOperationException("Tab doesn't exists");
                }
            }

            if (_currentTab != null)
            {
                _currentTab.Enable();
            }
        }

        protected override void EnableChildren()
        {
            if (_currentTab != null)
            {
                _currentTab.Enable();
            }
        }

        protected override void DisableChildren()
        {
            if (_currentTab != null)
            {
                _currentTab.Disable();
            }
        }

        public void SetStrategyTroopsLimit(UserReadContext user)
        {
            // Remaining is the daily limit minus purchases so far. With a limit of 5 and 5
            // purchases it is 0 and the reopening time is shown; with 3 purchases the text gets 2.
            // Only exactly zero counts as reached.
            var currentCount = StaticData.Current.BlackMarketData.StrategyTroopsPurchasesDailyLimit - user.BlackMarket.StrategyTroopsPurchasesCount;

            string text;
            string count;
            if (currentCount == 0)
            {
                if (_isLimitReached == false)
                {
                    // Flipping into the reached state resubscribes so Subscribe adds the
                    // normalization listener; the branch below does the reverse when leaving it.
                    MarkAsDirtyAndResubscribe();
                }
                _isLimitReached = true;
                text = Localizer.Instance.Localize("forms-blackMarket-strategyTroops-availableAfter");
                count = GetLeftTimeToUnlockBuying(user).GetDateTimeString(DateFormatModes.Full);
            }
            else
            {
                if (_isLimitReached)
                {
                    MarkAsDirtyAndResubscribe();
                }
                _isLimitReached = false;
                text = Localizer.Instance.Localize("forms-blackMarket-strategyTroops-limit");
                count = currentCount.ToString();
            }
            AvailableAmount.Set(string.Format(text, count));
        }

        public void SetTroopsLimit(UserReadContext user)
        {
            // Same flow as SetStrategyTroopsLimit, using the general troops limit, counter and
            // text keys shared by the Attacking and Defensive tabs.
            var currentCount = StaticData.Current.BlackMarketData.TroopsPurchasesDailyLimit - user.BlackMarket.TroopsPurchasesCount;

            string text;
            string count;
            if (currentCount == 0)
            {
                if (_isLimitReached == false)
                {
                    MarkAsDirtyAndResubscribe();
                }
                _isLimitReached = true;
                text = Localizer.Instance.Localize("forms-blackMarket-troops-availableAfter");
                count = GetLeftTimeToUnlockBuying(user).GetDateTimeString(DateFormatModes.Full);
            } else
            {
                if (_isLimitReached)
                {
                    MarkAsDirtyAndResubscribe();
                }
                _isLimitReached = false;
                text = Localizer.Instance.Localize("forms-blackMarket-troops-limit");
                count = currentCount.ToString();
            }
            AvailableAmount.Set(string.Format(text, count));
        }

        private static TimeSpan GetLeftTimeToUnlockBuying(UserReadContext user)
        {
            // Gives the time left until the next UTC midnight of server time, measured from the
            // user's normalization time. With server time at 18:30 and normalization at 18:30 the
            // same day, 5 hours 30 minutes remain.
            var nextDayTime = AppModel.ServerTime.UtcNow.Date.AddDays(1);
            return nextDayTime - user.Normalization.Time;
        }
    }
}
