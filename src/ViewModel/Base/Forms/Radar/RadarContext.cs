/*
 * Drives the radar form, which needs a radar building on the user's sector to open. It shows that
 * building's info tab and groups four more tabs for raid locations, side missions, static mines
 * and dynamic mines. Feature settings decide whether the mine and side-mission tabs may show. The
 * selected tab is saved into the form state when the form is disabled and restored on refresh.
 * When enabled, it loads location notes from the server if the user has a map position, fills the
 * mine tabs and recounts static and dynamic mines.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Map.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base.Forms.Questinfo;

namespace Assets.ViewModel.Base.Forms.Radar
{
    public class RadarContext : FormContext<RadarContext.State>
    {
        /// <summary>
        /// Values follow the order of tabs given to TabsContext, so an index and a Tab convert by
        /// cast: BuildingInfo is 0 and DynamicMines is 4.
        /// </summary>
        public enum Tab
        {
            BuildingInfo,
            RaidLocations,
            SideMissions,
            Locations,
            DynamicMines
        }

        public class State
        {
            public Tab TabToOpen;

            public State(Tab tabToOpen)
            {
                TabToOpen = tabToOpen;
            }

            /// <summary>
            /// A state made without arguments opens the raid locations tab.
            /// </summary>
            public State()
            {
                TabToOpen = Tab.RaidLocations;
            }
        }

        private readonly RadarLocationsContext _radarTab = new RadarLocationsContext();
        private readonly RadarDynamicMinesContext _dynamicRadarTab = new RadarDynamicMinesContext();
        private readonly RadarRaidLocationsContext _raidLocationsRadarTab = new RadarRaidLocationsContext();

        public readonly TabsContext Tabs;

        public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext();

        public readonly BoolProperty CanShowDynamicMinesTab = new BoolProperty();

        public readonly BoolProperty CanShowMinesTab = new BoolProperty();

        public readonly IntProperty LocationsCount = new IntProperty();

        public readonly IntProperty DynamicLocationsCount = new IntProperty();

        public readonly BoolProperty SideMissionTabShow = new BoolProperty();

        public readonly BoolProperty ShowBackground = new BoolProperty();

        public RadarContext()
        {
            // This tab order must stay in step with the Tab enum, since OnDisabled and
            // GetCurrentTab cast between the two.
            Tabs = new TabsContext(BuildingInfo, _raidLocationsRadarTab, new StoryMapInfoContext(), _radarTab, _dynamicRadarTab);
            // Recounts mines on every tab index change, whether or not the user made it; this
            // handler is never removed.
            Tabs.OnTabIndexChange += SetLocationsCount;

            CanShowDynamicMinesTab.Set(AppModel.Settings.Features.DynamicMines.Enabled);
            CanShowMinesTab.Set(AppModel.Settings.Features.ResourceMinesEnabled);
            SideMissionTabShow.Set(AppModel.Settings.Features.StoryRaidsEnabled);
        }

        protected override void Initialize(UserReadContext user)
        {
            CheckEmptyState();

            var radar = user.Sector.GetBuildingByType(SoTypeId.Radar);
            // Without a radar building the form cannot be built, so it throws instead of opening.
            if (radar == null)
                throw new System.NullReferenceException("Radar building os not present on the sector. Cannot open radar form.");
            TitleText.Set(radar.Type.Name);

            BuildingInfo.Set(new UserRef<SceneObject>(user, radar), TitleText);
        }

        protected override void OnEnabled()
        {
            LoadLocations();
            // Subscribed here and removed in OnDisabled, so repeated enable cycles leave only one
            // handler attached.
            Tabs.OnTabIndexChangeByUser += OnTabChange;
        }

        protected override void OnDisabled()
        {
            // Saves the open tab so the next refresh can restore it.
            CurrentState.TabToOpen = (Tab)Tabs.Index;
            Tabs.OnTabIndexChangeByUser -= OnTabChange;
        }

        protected override void Refresh(UserReadContext user)
        {
            // Static data is required only while the app model is active.
            if (AppModel.IsActive && StaticData.Current == null)
                throw new System.InvalidOperationException("Cannot init Radar without StaticData");

            Tabs.Index = GetCurrentTab(user);

            SetLocationsCount();
        }

        private void SetLocationsCount()
        {
            int locations;
            int dynamicLocations;

            GetLocationsCount(out locations, out dynamicLocations);

            LocationsCount.Set(locations);
            DynamicLocationsCount.Set(dynamicLocations);
        }

        static void GetLocationsCount(out int locations, out int dynamicLocations)
        {
            locations = 0;
            dynamicLocations = 0;
            // Null entries and notes that are not mines are skipped. For example, notes for a
            // static mine, a dynamic mine and a null entry give locations 1 and dynamicLocations
            // 1.
            foreach (var note in AppModel.LocationNotes.GetAvailableMines())
            {
                if (note == null || !note.IsMine)
                    continue;

                if (note.IsDynamicMine)
                    dynamicLocations++;
                else
                    locations++;
            }
        }

        protected virtual int GetCurrentTab(UserReadContext user)
        {
            // If the quest target check for the radar building passes, the building info tab at
            // index 0 opens; otherwise the tab saved in the state is used.
            return !QuestsUtils.CheckTargetBuilding(user, SoTypeId.Radar) ? (int)CurrentState.TabToOpen : 0;
        }

        void LoadLocations()
        {
            bool hasMapPos;
            using (var user = AppModel.ReadUserOrUseCurrent())
                hasMapPos = user.MapPos != null;

            // Without a map position no server request is made, and the mine tabs are filled at
            // once.
            if (!hasMapPos)
            {
                SetMineTabs();
            }
            else
            {
                var cmd = new GetLocationsCmd();
                cmd.IfStarting(cmdToStart =>
                {
                    // The loading flags go on when the command starts and off in the finished
                    // callback. That callback also fills the tabs and recounts mines after the
                    // fetch.
                    SetLoadingState(true);
                })
                    .IfFinished(delegate (WrapperCmd<GetLocationsCmd.Output> finishedCmd)
                    {
                        SetMineTabs();
                        SetLoadingState(false);
                        SetLocationsCount();
                    }).Execute();
            }

        }

        void SetLoadingState(bool isLoading)
        {
            _radarTab.IsLoading.Set(isLoading);
            _dynamicRadarTab.IsLoading.Set(isLoading);
        }

        void SetMineTabs()
        {
            _radarTab.Set();
            _dynamicRadarTab.Set();
        }

        void OnTabChange()
        {
            // Only tab changes made by the user reset the raid locations camera.
            _raidLocationsRadarTab.ResetCamera();
        }
    }
}
