/*
 * Chooses which alliance list is active in the embassy's alliances tab. AlliancesTabContext shows
 * one fixed list to users who are already in an alliance. Everyone else gets
 * AlliancesSubTabsContext, which switches between an alliance list and a join-at-once list as
 * TabIndex changes. Each level keeps one current child and forwards Enable and Disable only to it,
 * so only the visible list is active. Every switch disables the old child, loads data for the new
 * one, and then enables it.
 */
namespace Assets.ViewModel.Forms.Embassy
{
    #region Using Directives

    using Assets.Model;
    using Assets.Model.Gameplay;
    using Assets.ViewModel.Common.Contextes;
    using Assets.ViewModel.Common.Contextes.Core;
    using Assets.ViewModel.Forms.Ratings;

    #endregion

    public class AlliancesSubTabsContext : SimpleContext
    {
        /// <summary>
        /// The child that is currently enabled. It stays null until the first TabIndexOnChange.
        /// </summary>
        private IContext _currentTab;
        public readonly AlliancesDataContext FindAllianceTab = new AlliancesDataContext();

        public readonly IntProperty TabIndex = new IntProperty();
        public readonly EnterImmediatelyTabContext EnterImmediatelyTab = new EnterImmediatelyTabContext();

        /// <summary>
        /// Applies the current TabIndex at once instead of waiting for a change event.
        /// </summary>
        public void Set()
        {
            TabIndexOnChange();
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

        protected override void OnEnabled()
        {
            // TabIndex is observed only while this context is enabled. A value set while it is
            // disabled takes effect only through Set.
            TabIndex.OnChange += TabIndexOnChange;
        }

        protected override void OnDisabled()
        {
            TabIndex.OnChange -= TabIndexOnChange;
        }

        private void TabIndexOnChange()
        {
            if (_currentTab != null)
            {
                _currentTab.Disable();
            }

            // TabIndex holds the Tab enum as an int: 0 is AlliancesList and 1 is EnterToAlliance.
            // Any other value throws below.
            var tab = (Tab) TabIndex.Value;

            switch (tab)
            {
                case Tab.AlliancesList:
                    _currentTab = FindAllianceTab;
                    FindAllianceTab.LoadRatings();
                    break;
                case Tab.EnterToAlliance:
                    _currentTab = EnterImmediatelyTab;
                    EnterImmediatelyTab.LoadAlliances();
                    break;
                default:
                    throw new System.InvalidOperationException("Tab doesn't exists");
            }
            // Reports the chosen sub tab to the wizard helper before the new tab is enabled.
            AppViewModel.MainScene.Context.Wizard.Utils.CheckEmbassyAlliancesSubTab(tab);
            _currentTab.Enable();
        }

        public enum Tab
        {
            AlliancesList,
            EnterToAlliance
        }
    }

    public class AlliancesTabContext : SimpleContext
    {
        private IContext _currentContainer;

        public readonly AlliancesSubTabsContext AlliancesSubTabs = new AlliancesSubTabsContext();
        public readonly AlliancesDataContext DefaultAlliances = new AlliancesDataContext();
        public readonly BoolProperty ShowDefaultAlliancesList = new BoolProperty();

        protected override void EnableChildren()
        {
            if (_currentContainer != null)
            {
                _currentContainer.Enable();
            }
        }

        protected override void DisableChildren()
        {
            if (_currentContainer != null)
            {
                _currentContainer.Disable();
            }
        }

        public void Set(UserReadContext user)
        {
            SetViewMode(user.Alliance.UserInAlliance);
        }

        public void Set(AlliancesSubTabsContext.Tab subTab)
        {
            // Changing TabIndex reaches TabIndexOnChange only through the OnChange subscription
            // that exists while the sub tabs context is enabled.
            AlliancesSubTabs.TabIndex.Set((int) subTab);
        }

        /// <summary>
        /// Users in an alliance get DefaultAlliances, and everyone else gets the sub tabs.
        /// ShowDefaultAlliancesList tells the view which one is showing.
        /// </summary>
        private void SetViewMode(bool userInAlliance)
        {
            if (_currentContainer != null)
            {
                _currentContainer.Disable();
            }

            if (userInAlliance)
            {
                ShowDefaultAlliancesList.Set(true);
                _currentContainer = DefaultAlliances;
                DefaultAlliances.LoadRatings();
            }
            else
            {
                ShowDefaultAlliancesList.Set(false);
                _currentContainer = AlliancesSubTabs;
                AlliancesSubTabs.Set();
            }

            _currentContainer.Enable();
        }
    }
}
