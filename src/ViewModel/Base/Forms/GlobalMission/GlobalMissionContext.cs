/*
 * Form for the global mission, with three tabs: description, personal info and ratings. TabIndex
 * drives which child context is active. Each change writes the tab back into the form state,
 * disables the old child, enables the new one and tells WizardManager. Refresh runs on quest state
 * changes. It brings TabIndex in line with the stored tab, then updates the button text, the
 * participation flag and the quest state. The two buttons send their action to whichever child tab
 * is shown.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Model.Base;
using Assets.Model.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.Model.Base.Gameplay;

namespace Assets.ViewModel.Base.Forms.GlobalMission
{
    public class GlobalMissionContext : FormContext<GlobalMissionContext.State>
    {
        public readonly GlobalMissionDescriptionContext DescriptionInfo = new GlobalMissionDescriptionContext();
        public readonly GlobalMissionPersonalInfoContext PersonalInfo = new GlobalMissionPersonalInfoContext();
        public readonly GlobalMissionRatingsContext Ratings = new GlobalMissionRatingsContext();

        public readonly IntProperty TabIndex = new IntProperty();
        public readonly IntProperty GlobalMissionState = new IntProperty();

        public readonly StringProperty SecondButtonText = new StringProperty();
        public readonly BoolProperty UserParticipateInCollecting = new BoolProperty();

        /// <summary>
        /// Only the shown tab's child is kept enabled. EnableChildren and DisableChildren touch
        /// only this one.
        /// </summary>
        private IContext _currentTab;

        public GlobalMissionContext()
        {
        }

        protected override void Initialize(UserReadContext user)
        {
            // Both handlers are attached here, before any Refresh, so the first TabIndex change
            // already swaps the tab and updates the button text.
            TabIndex.OnChange += SetButtonsText;
            TabIndex.OnChange += TabIndexOnChange;

            DescriptionInfo.OnGlobalMissionStarted += RefreshAfterMissionStarting;

            // The title is set only when both the mission and its quest exist. Otherwise it stays
            // unset.
            if (user.GlobalEvents.GlobalMission == null)
                return;

            var quest = user.Quests[user.GlobalEvents.GlobalMission.QuestId];
            if (quest == null)
                return;

            TitleText.Set(quest.Name);
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.QuestStateChanged, user.GlobalEvents.GlobalMission);
        }

        protected override void Refresh(UserReadContext user)
        {
            var state = user.GlobalEvents.GlobalMission;
            // Without a state, completions or a first completion with a global mission, the tab
            // and text are left as they were.
            if (state == null || state.Completions == null || state.Completions[0].GlobalMission == null)
                return;

            SetTabIndex();
            // Makes sure a tab context is picked even when setting TabIndex caused no change
            // handler to run.
            if (_currentTab == null)
                TabIndexOnChange();

            SetButtonsText();

            // A rating position of zero or more counts as taking part. A negative position means
            // the user is not in the rating.
            UserParticipateInCollecting.Set(AppModel.Ratings.GlobalMissionRatingPosition >= 0);

            GlobalMissionState.Set((int)state.StateId);
        }

        private void RefreshAfterMissionStarting()
        {
            // Stores the target tab and marks the form dirty. The next Refresh then switches
            // TabIndex to the personal info tab through SetTabIndex.
            CurrentState.TabToOpen = Tab.PersonalInfo;
            MarkAsDirty();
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

        private void SetButtonsText()
        {
            var tabToOpen = (Tab)TabIndex.Value;
            // On the description tab SecondButtonText is left as it was.
            if (tabToOpen == Tab.Description)
                return;
            SecondButtonText.Set(GlobalEventsHelper.GetSecondButtonText(tabToOpen));
        }

        private void SetTabIndex()
        {
            // True when the stored tab differs from the shown index. The index is also set when no
            // child has been picked yet.
            var needToRefreshTabIndex = (int) CurrentState.TabToOpen != TabIndex;
            if (needToRefreshTabIndex || _currentTab == null)
                TabIndex.Set((int)CurrentState.TabToOpen);
        }

        private void TabIndexOnChange()
        {
            CurrentState.TabToOpen = (Tab) TabIndex.Value;

            if (_currentTab != null)
                _currentTab.Disable();

            _currentTab = GetTabContext(CurrentState.TabToOpen);

            if (_currentTab != null)
                _currentTab.Enable();

            // Runs on every tab change, including the first one made from Refresh.
            WizardManager.HandleGlobalMissionTab(CurrentState.TabToOpen);
        }

        private IContext GetTabContext(Tab tab)
        {
            switch (tab)
            {
                case Tab.Description:
                    return DescriptionInfo;
                case Tab.PersonalInfo:
                    return PersonalInfo;
                case Tab.Ratings:
                    return Ratings;
                default:
                    // Unknown tab values give null, so no child is enabled.
                    return null;
            }

        }

        public void OnClickFirstButton()
        {
            var tabToOpen = (Tab) TabIndex.Value;
            // The first button only acts on the ratings tab.
            switch (tabToOpen)
            {
                case Tab.Ratings:
                    Ratings.OnClickShowUserInRating();
                    break;
                default:
                    break;
            }
        }

        public void OnClickSecondButton()
        {
            var tabToOpen = (Tab) TabIndex.Value;

            // Each tab has its own second button action. On the description tab it may start the
            // mission or close it.
            switch (tabToOpen)
            {
                case Tab.Description:
                    DescriptionInfo.OnGlobalMissionStart();
                    break;
                case Tab.PersonalInfo:
                    PersonalInfo.OnClickRadarButton();
                    break;
                case Tab.Ratings:
                    Ratings.OnClickShowTop();
                    break;
            }
        }

        /// <summary>
        /// Passed in when the form opens, and written back on every tab change, so the form keeps
        /// its selected tab.
        /// </summary>
        public class State
        {
            public Tab TabToOpen;
        }

        public enum Tab
        {
            Description,
            PersonalInfo,
            Ratings
        }
    }
}
