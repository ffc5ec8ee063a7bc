/*
 * Form for one alliance mission, identified by MissionId in its state, with three tabs:
 * description, mission info and ratings. Refresh forces the tab from the mission state:
 * Description when the mission is completed, MissionInfo otherwise. The TabIndex change handler
 * swaps which child context is enabled, giving it the mission id first. Only one tab context is
 * enabled at a time, and enabling or disabling the form also applies to that tab. Every tab switch
 * is reported to the wizard manager.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.ViewModel.Controls.Wizard;

namespace Assets.ViewModel.Base.Forms.AllianceMission
{
    public class AllianceMissionContext : FormContext<AllianceMissionContext.State>
    {
        public readonly BoolProperty MissionCompleted = new BoolProperty();
        public readonly IntProperty TabIndex = new IntProperty();

        public readonly AllianceMissionDescriptionContext Description = new AllianceMissionDescriptionContext();
        public readonly AllianceMissionInfoContext MissionInfo = new AllianceMissionInfoContext();
        public readonly AllianceMissionRatings Ratings = new AllianceMissionRatings();

        private IContext _currentTab;
        private Tab _lastOpenedTab;

        protected override void Initialize(UserReadContext user)
        {
            // Hooked once at initialization, so any later TabIndex.Set runs the tab switch.
            TabIndex.OnChange += TabIndexOnChange;
            TitleText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-formTitle"));
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Alliance.Missions.OnMissionChanged);
            Subscriber.Enable(user.Alliance.Missions.OnChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            Assets.Model.Base.Gameplay.Alliances.Data.AllianceMission mission = user.Alliance.Missions.GetAllianceMission(CurrentState.MissionId);
            // A mission that cannot be found counts as not completed.
            MissionCompleted.Set(mission != null && mission.MissionState == AllianceMissionState.Completed);

            if (MissionCompleted.Value)
            {
                // When the tab already matches, TabIndexOnChange is called directly, so the tab
                // context is fetched and enabled again on every refresh.
                if (TabIndex.Value != (int) Tab.Description)
                {
                    TabIndex.Set((int) Tab.Description);
                }
                else
                {
                    TabIndexOnChange();
                }
            }
            else
            {
                if (TabIndex.Value != (int) Tab.MissionInfo)
                {
                    TabIndex.Set((int)Tab.MissionInfo);
                }
                else
                {
                    TabIndexOnChange();
                }
            }
        }

        protected override void EnableChildren()
        {
            if (_currentTab != null)
            {
                // Only the chosen tab follows the form's enable; the other tab contexts stay off.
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

        private void TabIndexOnChange()
        {
            // A value outside Tab gives no tab context, because GetTabContext returns null, but
            // the previous tab is still disabled.
            _lastOpenedTab = (Tab)TabIndex.Value;

            if (_currentTab != null)
            {
                // The old tab is disabled before the new one is enabled, so choosing the same tab
                // again disables and then re-enables it.
                _currentTab.Disable();
            }

            _currentTab = GetTabContext(_lastOpenedTab);
            if (_currentTab != null)
            {
                _currentTab.Enable();
            }

            // Called on every switch, including a repeat of the same tab or a value with no
            // context.
            WizardManager.HandleAllianceMissionTab(_lastOpenedTab);
        }

        private IContext GetTabContext(Tab tab)
        {
            switch (tab)
            {
                case Tab.Description:
                    // The mission id is set before the context is returned, so the tab has it
                    // before it is enabled.
                    Description.SetMissionId(CurrentState.MissionId);
                    return Description;
                    
                case Tab.MissionInfo:
                    MissionInfo.SetMissionId(CurrentState.MissionId);
                    return MissionInfo;
                
                case Tab.Ratings:
                    Ratings.SetMissionId(CurrentState.MissionId);
                    return Ratings;

                default:
                    return null;
            }
        }
        
        public class State
        {
            /// <summary>
            /// Id of the mission shown. Refresh and every tab look it up in the user's alliance
            /// missions.
            /// </summary>
            public long MissionId;
        }

        public enum Tab
        {
            Description,
            MissionInfo,
            Ratings
        }
    }
}
