/*
 * Hosts a global mission form with three tabs, each shown by its own child context: description,
 * personal info and ratings. TabIndex decides which tab is visible. Its change handlers update the
 * second button's text, disable the previous child and enable the new one, store the tab in the
 * form state, and notify the wizard utilities. Refresh applies the stored TabToOpen only when the
 * mission's first completion carries global mission data. The description child's start event
 * switches the stored tab to personal info and marks the form dirty. The button handlers route
 * clicks to whichever tab is active.
 */
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Model.Common.Misc;
using Assets.ViewModel.Base.Forms.GlobalMission;

namespace Assets.ViewModel.Forms.GlobalMission
{
    public class GlobalMissionContext : FormContext<GlobalMissionContext.State>
    {
        /// <summary>
        /// The child that is enabled now. It is null until the first tab switch, and EnableChildren
        /// and DisableChildren act only on this one child.
        /// </summary>
        private IContext _currentTab;
        
        public readonly GlobalMissionDescriptionContext DescriptionInfo = new GlobalMissionDescriptionContext();
        public readonly GlobalMissionPersonalInfoContext PersonalInfo = new GlobalMissionPersonalInfoContext();
        public readonly GlobalMissionRatingsContext Ratings = new GlobalMissionRatingsContext();
        public readonly IntProperty TabIndex = new IntProperty();
        public readonly IntProperty GlobalMissionState = new IntProperty();
        public readonly StringProperty SecondButtonText = new StringProperty();
        public readonly BoolProperty UserParticipateInCollecting = new BoolProperty();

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
        
        protected override void Initialize(UserReadContext user)
        {
            // The handlers run in subscription order on each change, so the button text is set
            // before the tab contexts are swapped.
            TabIndex.OnChange += SetButtonsText;
            TabIndex.OnChange += TabIndexOnChange;
            DescriptionInfo.OnGlobalMissionStarted += RefreshAfterMissionStarting;
            var globalMission = user.GlobalEvents.GlobalMission;
            
            if (globalMission == null)
            {
                return;
            }
            
            // The title is set only when both the mission and its quest exist. Otherwise TitleText
            // is left as it was.
            var quest = user.Quests[globalMission.QuestId];

            if (quest == null)
            {
                return;
            }
                
            TitleText.Set(quest.Name);
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Refreshes when the global mission quest state changes.
            Subscriber.Enable(user.Quests.QuestStateChanged, user.GlobalEvents.GlobalMission);
        }
        
        protected override void Refresh(UserReadContext user)
        {
            var questState = user.GlobalEvents.GlobalMission;

            // Nothing is updated unless the first completion of the mission carries global mission
            // data.
            if (questState == null || questState.Completions == null || questState.Completions[0].GlobalMission == null)
            {
                return;
            }
            
            SetTabIndex();

            // On the first refresh TabIndex may already equal the stored tab and raise no change,
            // so the tab is opened directly.
            if (_currentTab == null)
            {
                TabIndexOnChange();
            }

            SetButtonsText();
            // A rating position of 0 or more counts as taking part. A negative position counts as
            // not taking part.
            UserParticipateInCollecting.Set(AppModel.Ratings.GlobalMissionRatingPosition >= 0);
            GlobalMissionState.Set((int)questState.StateId);
        }
        
        private void RefreshAfterMissionStarting()
        {
            // Only the stored tab changes here. The next Refresh moves TabIndex to it through
            // SetTabIndex.
            CurrentState.TabToOpen = Tab.PersonalInfo;
            
            MarkAsDirty();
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

        private void SetButtonsText()
        {
            // On the description tab the method returns early, so SecondButtonText keeps whatever
            // was last set.
            var tabIndex = (Tab)TabIndex.Value;

            if (tabIndex == Tab.Description)
            {
                return;
            }

            SecondButtonText.Set(GlobalEventsHelper.GetSecondButtonText(tabIndex));
        }

        private void SetTabIndex()
        {
            var tab = (int)CurrentState.TabToOpen;

            // Sets TabIndex only when the stored tab differs, or when no tab has been opened yet.
            if (tab != TabIndex || _currentTab == null)
            {
                TabIndex.Set(tab);
            }
        }

        private void TabIndexOnChange()
        {
            // Writes the visible tab back to the state, so a later Refresh keeps it instead of
            // switching back.
            CurrentState.TabToOpen = (Tab)TabIndex.Value;
            
            if (_currentTab != null)
            {
                _currentTab.Disable();
            }
            
            _currentTab = GetTabContext(CurrentState.TabToOpen);
			
            if (_currentTab != null)
            {
                _currentTab.Enable();
            }
            
            AppViewModel.MainScene.Context.Wizard.Utils.HandleGlobalMissionTab(CurrentState.TabToOpen);
        }

        /// <summary>
        /// An enum value outside the three tabs yields null, and then no child is enabled.
        /// </summary>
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
                    return null;
            }
        }
        
        /// <summary>
        /// Only the ratings tab has a first-button action. Clicks on other tabs are ignored.
        /// </summary>
        public void OnClickFirstButton()
        {
            var tab = (Tab)TabIndex.Value;

            switch (tab)
            {
                case Tab.Ratings:
                    Ratings.OnClickShowUserInRating();
                    break;
            }
        }

        /// <summary>
        /// The second button starts or closes the mission on the description tab, opens the radar
        /// on personal info, and shows the top list on ratings.
        /// </summary>
        public void OnClickSecondButton()
        {
            switch ((Tab)TabIndex.Value)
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
    }
}
