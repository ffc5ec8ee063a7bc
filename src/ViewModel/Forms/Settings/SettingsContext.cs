/*
 * Drives the settings form's five tabs. The state's TabToOpen picks the tab, and Refresh moves it
 * into TabIndex. ChangeTabIndex then disables the previous tab, sets the title, fills the options
 * or profile tab from the user and enables the new tab. When the form is enabled or disabled, only
 * the current tab follows it.
 */
using System;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Forms.Settings;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Forms.Settings
{
    public class SettingsContext : FormContext<SettingsContext.State>
    {
        #region Nested classes 
        /// <summary>
        /// The values map to TabIndex as Help 0, Options 1, Profile 2, News 3 and About 4.
        /// </summary>
        public enum Tab
        {
            Help,
            Options,
            Profile,
            News,
            About
        }
        public class State
        {
            public Tab TabToOpen;
        }
        #endregion

        #region Properties
        private IContext _currentTab;
        public readonly OptionsContext Options = new OptionsContext();
        public readonly HelpContext Help = new HelpContext();
        public readonly ProfileContext Profile = new ProfileContext();
        public readonly NewsTabContext News = new NewsTabContext();
        public readonly AboutContext About = new AboutContext();

        /// <summary>
        /// Starts at -1, which matches no tab, so the first Refresh always takes the Set branch.
        /// </summary>
        public readonly IntProperty TabIndex = new IntProperty(-1);

        #endregion
        #region Implementation 

        public SettingsContext()
        { }

        protected override void Initialize(UserReadContext user)
        {
            TabIndex.OnChange += OnTabIndexChange;
        }

        /// <summary>
        /// If the wanted tab differs, setting TabIndex lets the OnChange handler from Initialize
        /// switch tabs; otherwise ChangeTabIndex runs directly, so the same tab is filled again.
        /// For example, TabToOpen Profile with TabIndex -1 sets 2, and the handler fills and
        /// enables Profile.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            CheckEmptyState();
            var newTab = (int) CurrentState.TabToOpen;
            if (newTab != TabIndex)
            {
                TabIndex.Set(newTab);
                return;
            }
            ChangeTabIndex(user);
        }

        private void OnTabIndexChange()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                ChangeTabIndex(user);
            }
        }

        private void ChangeTabIndex(UserReadContext user)
        {
            var newTab = (Tab) TabIndex.Value;
            // The index is written back so the state records a tab chosen through TabIndex.
            CurrentState.TabToOpen = newTab; 
            if (_currentTab != null)
            {
                _currentTab.Disable();
            }
            switch (newTab)
            {
                case Tab.Help:
                    TitleText.SetLocalizedValue("forms-settings-helpTabName");
                    _currentTab = Help;
                    break;
                case Tab.Options:
                    TitleText.SetLocalizedValue("forms-settings-optionsTabName");
                    Options.Set(user);
                    _currentTab = Options;
                    break;
                case Tab.Profile:
                    TitleText.SetLocalizedValue("forms-settings-profileTabName");
                    Profile.Set(user);
                    _currentTab = Profile;
                    break;
                case Tab.News:
                    TitleText.SetLocalizedValue("forms-settings-newsTabName");
                    _currentTab = News;
                    break;
                case Tab.About:
                    TitleText.SetLocalizedValue("forms-settings-aboutTabName");
                    _currentTab = About;
                    break;
                default:
                    // Any index outside 0 to 4 throws.
                    throw new ArgumentOutOfRangeException(newTab.ToString());
            }
            if (_currentTab != null)
            {
                _currentTab.Enable();
            }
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

        #endregion
    }
}
