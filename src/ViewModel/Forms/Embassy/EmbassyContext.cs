/*
 * Runs the embassy form, which hosts building info, alliance info, create-alliance and alliances
 * tabs selected by TabIndex, with only the current tab enabled. Refresh reads the user's alliance
 * state, caches the alliance id and the statistics and diplomacy permissions, and decides whether
 * leader settings are shown. It then either sets TabIndex to State.TabToOpen, which fires
 * OnChange, or calls ChangeTabIndex directly when the value is unchanged. ChangeTabIndex writes
 * the chosen tab back into the state, keeping the two in step. Joining an alliance while the form
 * is open switches once to the alliance info tab.
 */
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Forms.BuildingInfo;
namespace Assets.ViewModel.Forms.Embassy
{
    #region Using Directives

    using System;
    using Assets.Model;
    using Assets.Model.Gameplay;
    using Assets.Model.Gameplay.Alliances.Data;
    using Assets.Model.Gameplay.Common.SceneObjects;
    using Assets.ViewModel.Common.Contextes;
    using Assets.ViewModel.Common.Contextes.Core;
    using Assets.ViewModel.Forms.AllianceSettings;
using Assets.ViewModel.Base;

    #endregion

    public class EmbassyContext : FormContext<EmbassyContext.State>
    {
        private IContext _currentTab;
        /// <summary>
        /// Permission flags cached by Refresh. They are updated only while the user has an alliance
        /// and a rank.
        /// </summary>
        private bool _userCanSeeStatistics;
        private bool _userCanDiplomacy;
        /// <summary>
        /// Holds the membership seen at the previous Refresh, so that leaving an alliance is caught
        /// once and sends the form to the Alliances tab.
        /// </summary>
        private bool _userInAllianceLastRefresh;

        /// <summary>
        /// Starts at -1, which is no tab, so the first Refresh finds it different from TabToOpen
        /// and sets it.
        /// </summary>
        public readonly IntProperty TabIndex = new IntProperty(-1);
        public readonly BoolProperty ShowSettings = new BoolProperty();

        public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext();
        public readonly AllianceInfoControlContext AllianceInfoTab = new AllianceInfoControlContext();
        public readonly CreateAllianceContext CreateAlliance = new CreateAllianceContext();
        public readonly AlliancesTabContext Alliances = new AlliancesTabContext();

        public readonly BoolProperty HasAnAlliance = new BoolProperty();

        /// <summary>
        /// Stays -1 until the user is seen in an alliance. After that it holds the last alliance
        /// id, even once the user has left.
        /// </summary>
        private long _allianceId = -1;

        public class State
        {
            public Tab TabToOpen;
            /// <summary>
            /// SlotId and ObjectRef are passed to the building info tab whenever it is shown.
            /// </summary>
            public int? SlotId;
            /// <summary>
            /// This sub tab is applied each time the Alliances tab is opened.
            /// </summary>
            public AlliancesSubTabsContext.Tab AlliancesTab;
            public UserRef<SceneObject> ObjectRef;

            public State()
            {
            }

            public State(UserRef<SceneObject> sceneObjectRef)
            {
                ObjectRef = sceneObjectRef;
            }
        }

        public enum Tab
        {
            BuildingInfo,
            AllianceInfo,
            CreateAlliance,
            AllianceBoard,
            Alliances
        }

        protected override void Initialize(UserReadContext user)
        {
            CheckEmptyState();
            TitleText.SetLocalizedValue("forms-embassy-header");
            BuildingInfo.Set(CurrentState.ObjectRef, TitleText, CurrentState.SlotId);
            // From here on, every TabIndex change, including those made by Refresh, runs
            // ChangeTabIndex.
            TabIndex.OnChange += OnChange;
        }

        protected override void Subscribe(UserReadContext user)
        {
            user.Alliance.OnChanged.Subscribe(SwitchTabsByJoinAlliance);
        }

        /// <summary>
        /// A one-shot handler: it unsubscribes after the first alliance change whether or not the
        /// user joined. On a join it targets AllianceInfo and marks the form dirty so that Refresh
        /// switches to it.
        /// </summary>
        private void SwitchTabsByJoinAlliance(UserReadContext user)
        {
            if (user.Alliance.UserInAlliance)
            {
                CurrentState.TabToOpen = Tab.AllianceInfo;
                MarkAsDirty();
            }
            user.Alliance.OnChanged.Unsubscribe(SwitchTabsByJoinAlliance);
        }

        protected override void Refresh(UserReadContext user)
        {
            CheckEmptyState();

            HasAnAlliance.Set(user.Alliance.UserInAlliance);

            if (HasAnAlliance)
            {
                _allianceId = user.Alliance.Id;
                _userInAllianceLastRefresh = true;
            }
            else if (_userInAllianceLastRefresh)
            {
                _userInAllianceLastRefresh = false;
                CurrentState.TabToOpen = Tab.Alliances;
            }

            // The settings button is shown only to the leader of the alliance whose id is cached.
            if (user.Alliance.UserInAlliance && user.Alliance.Id == _allianceId
                && user.Alliance.UserRankId.HasValue && user.Alliance.UserRankId.Value == AllianceMemberRankId.Leader)
            {
                ShowSettings.Set(true);
            }
            else
            {
                ShowSettings.Set(false);
            }

            if (HasAnAlliance && user.Alliance.UserRankId.HasValue)
            {
                AllianceMemberRankId rank = user.Alliance.UserRankId.Value;
                var permissions = user.Alliance.Permissions;
                _userCanSeeStatistics = permissions.HasPermission(rank, AlliancePermissionType.Statistics);
                _userCanDiplomacy = permissions.HasPermission(rank, AlliancePermissionType.Diplomatic);
            }

            // For example, if the state says Alliances (4) and TabIndex is 1, Set fires OnChange
            // and the tab switches. If both are 4, ChangeTabIndex is called directly so the tab is
            // still rebuilt with fresh user data.
            if ((int) CurrentState.TabToOpen != TabIndex)
            {
                TabIndex.Set((int) CurrentState.TabToOpen);
            }
            else
            {
                ChangeTabIndex(user);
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

        private void OnChange()
        {
            // No tab switch happens while AppModel is inactive.
            if (!AppModel.IsActive)
            {
                return;
            }
            using (UserReadContext userReadContext = AppModel.ReadUserOrUseCurrent())
            {
                ChangeTabIndex(userReadContext);
            }
        }

        private void ChangeTabIndex(UserReadContext user)
        {
            if (_currentTab != null)
            {
                _currentTab.Disable();
            }

            var tab = (Tab) TabIndex.Value;
            // Writing the index back keeps the state matched to a TabIndex change made from the
            // view, so the next Refresh does not switch back.
            CurrentState.TabToOpen = (Tab) TabIndex.Value;

            switch (tab)
            {
                case Tab.BuildingInfo:
                    BuildingInfo.Set(CurrentState.ObjectRef, TitleText, CurrentState.SlotId);
                    _currentTab = BuildingInfo;
                    break;
                case Tab.AllianceInfo:
                    _currentTab = AllianceInfoTab;
                    AllianceInfoTab.Set(user, _allianceId, _userCanSeeStatistics, _userCanDiplomacy);
                    break;
                case Tab.AllianceBoard:
                    // AllianceBoard returns before the wizard check. The previous tab stays
                    // disabled and _currentTab still refers to it.
                    return;
                case Tab.CreateAlliance:
                    _currentTab = CreateAlliance;
                    break;
                case Tab.Alliances:
                    _currentTab = Alliances;
                    // The first Set chooses between the fixed list and the sub tabs. The second
                    // selects the sub tab stored in the state.
                    Alliances.Set(user);
                    Alliances.Set(CurrentState.AlliancesTab);
                    break;
                default:
                    throw new System.InvalidOperationException("Tab doesn't exists");
            }
            AppViewModel.MainScene.Context.Wizard.Utils.EmbassyCheckTab(tab);
            _currentTab.Enable();
        }

        public void OpenSettings()
        {
            AppViewModel.Forms.Open(FormType.AllianceSettingsForm, new AllianceSettingsContext.State{AllianceId=_allianceId});
        }
    }
}
