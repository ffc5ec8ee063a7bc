/*
 * Hosts two tabs, VIP info and daily loyalty, and keeps only the selected child enabled. Refresh
 * copies the tab stored in State into TabIndex. While the form is enabled, a change there runs
 * TabIndexOnChange, which disables the old child, records the new tab back into State, retitles
 * the form and enables the new child. EnableChildren and DisableChildren act only on that current
 * child.
 */
namespace Assets.ViewModel.Forms.VipStatus
{
    using System;
    using Assets.Model;
    using Assets.Model.Common.Localization;
    using Assets.Model.Gameplay;
    using Assets.Model.Gameplay.Static;
    using Assets.Model.Gameplay.Static.Data;
    using Assets.ViewModel.Common.Contextes;
    using Assets.ViewModel.Common.Contextes.Core;
    using Assets.ViewModel.Forms.DailyLoyalty;
    using Assets.ViewModel.Popups;

    public class VipStatusContext
        : FormContext<VipStatusContext.State>
    {
        IContext _currentTab;
        /// <summary>
        /// -1 matches no Tab value, so the first Refresh always counts as a change and selects a
        /// child.
        /// </summary>
        public readonly IntProperty TabIndex = new IntProperty(-1);
        public readonly VipInfoControlContext VipInfoControl = new VipInfoControlContext();
        public readonly DailyLoyaltyControlContext DailyLoyaltyInfoControl = new DailyLoyaltyControlContext();
        public readonly IntProperty DailyLoyaltyEnabled = new IntProperty(0);

        public enum Tab
        {
            Vip,
            DailyLoyalty
        }

        public class State
        {
            public Tab TabToOpen;
        }

        protected override void Initialize(Assets.Model.Gameplay.UserReadContext user)
        {
            CheckEmptyState();
            TitleText.SetLocalizedValue("forms-vipStatus-headerTitle");
        }

        protected override void Subscribe(Assets.Model.Gameplay.UserReadContext user)
        {
        }

        protected override void Refresh(Assets.Model.Gameplay.UserReadContext user)
        {
            // Throws only while the model is active and static data is missing.
            if (AppModel.IsActive && StaticData.Current == null)
                throw new InvalidOperationException("Cannot init BlackMarket without StaticData");

            CheckEmptyState();

            var tab = (int)CurrentState.TabToOpen;
            // Setting only on a difference avoids rerunning the tab switch on every refresh.
            if (tab != TabIndex)
                TabIndex.Set(tab);
        }

        protected override void OnEnabled()
        {
            TabIndex.OnChange += TabIndexOnChange;
        }

        protected override void OnDisabled()
        {
            TabIndex.OnChange -= TabIndexOnChange;
        }

        protected override void EnableChildren()
        {
            if (_currentTab != null)
                _currentTab.Enable();

        }

        protected override void DisableChildren()
        {
            if (_currentTab != null)
                _currentTab.Disable();
        }


        /// <summary>
        /// Runs only between OnEnabled and OnDisabled, because the handler is attached and detached
        /// there.
        /// </summary>
        void TabIndexOnChange()
        {
            if (_currentTab != null)
                _currentTab.Disable();

            var newTab = (Tab)TabIndex.Value;
            // Writing the tab back keeps later Refresh calls from switching to an older tab.
            CurrentState.TabToOpen = newTab;

            switch (newTab)
            {
                case Tab.Vip:
                    TitleText.SetLocalizedValue("forms-vipStatus-headerTitle");
                    _currentTab = VipInfoControl;
                    break;
                case Tab.DailyLoyalty:
                    TitleText.SetLocalizedValue("forms-dailyLoyalty-headerTitle");
                    _currentTab = DailyLoyaltyInfoControl;
                    break;
                default:
                    // Any other value throws after the old child has already been disabled.
                    throw new InvalidOperationException("Tab " + newTab + " is not exists");
            }

            if (_currentTab != null)
                _currentTab.Enable();
        }
    }
}
