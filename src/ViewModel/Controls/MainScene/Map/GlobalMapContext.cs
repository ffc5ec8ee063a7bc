/*
 * Keeps the view state of the global map: the visible rectangle and position for each of its two
 * modes, and the observable sets of sectors, locations, towers, alliance cities, raids and moving
 * units drawn on it. A change to either rectangle or to AllianceCityState calls RefreshMap, which
 * sends a map or towers request. The start and finish handlers toggle CommandExecuting, and a
 * change that arrives during a request is held in _mapDirty and replayed once when that request
 * finishes. Successful answers fill the note sets, Refresh fills raids and units from the user
 * model, and MapCoordinates follows the position of the active mode.
 */
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.MailFriends;
using Assets.Model.Network.GameServer;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Map.Commands;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls.MainScene.Map
{
    public class GlobalMapContext : RefreshableContext
    {
#region Nested Transfer


        /// <summary>
        /// Common, WorldMap and Resources share Normal's value, so every comparison and switch case
        /// on Normal also matches them; Towers is the only distinct second mode.
        /// </summary>
        public enum GlobalMapStates
        {
            Normal,
            Towers,
            /// <summary>
            /// Later names of the plain global map.
            /// </summary>
            Common = Normal,
            WorldMap = Normal,
            Resources = Normal
        }

        /// <summary>
        /// Why the map is opened for the alliance's city: to build a new one or to move it.
        /// </summary>
        public enum AllianceCityStates
        {
            Build,
            Replace
        }
#endregion

        /// <summary>
        /// Set when the map is opened to place the alliance city.
        /// </summary>
        public readonly Property<AllianceCityStates?> AllianceCityState = new Property<AllianceCityStates?>();

        public readonly GlobalMapSquadAmountContext SquadAmount = new GlobalMapSquadAmountContext();
        public readonly BoolProperty CommandExecuting = new BoolProperty();
        public readonly BoolProperty GlobalMapBusy = new BoolProperty();
        public readonly MapPosProperty CurrentPosition = new MapPosProperty();
        public readonly MapPosContext MapPosInputContext;
        public readonly MapPosProperty CurrentTowersPosition = new MapPosProperty();
        public readonly MapPosProperty UserPosition = new MapPosProperty();
        public readonly MapRectProperty CurrentRect = new MapRectProperty();
        public readonly MapRectProperty CurrentTowersRect = new MapRectProperty();
        public readonly IntProperty MinCoordValue = new IntProperty(-50000);
        public readonly IntProperty MaxCoordValue = new IntProperty(50000);

        /// <summary>
        /// Each set is keyed by the selector passed in the constructor, which is the note Id for
        /// notes, UnitId for units and UniqueKey for alliance city places.
        /// </summary>
        public readonly ObservableSet<GlobalMapSectorContext, UserNote> Sectors;
        public readonly ObservableSet<GlobalMapLocationContext, LocationNote> Locations;
        public readonly ObservableSet<GlobalMapTowerLocationContext, LocationNote> TowerLocations;
        public readonly ObservableSet<GlobalMapTowerLocationAreaContext, LocationNote> TowerLocationsArea;

        public readonly ObservableSet<GlobalMapRaidLocationContext, RaidLocation> Raids;
        public readonly ObservableSet<GlobalMapUnitContext, Unit> Units;
        public readonly ObservableSet<GlobalMapAllianceCityContext, LocationNote> AllianceCities;
        public readonly ObservableSet<GlobalMapAllianceCityPlaceContext, GlobalMapAllianceCityPlaceContext.State> AllianceCityPlaces;

        public readonly Property<GlobalMapStates> GlobalMapMode = new Property<GlobalMapStates>(GlobalMapStates.Normal);
        public readonly MapPosProperty MapCoordinates = new MapPosProperty();
        /// <summary>
        /// Set when a refresh is asked for while a request is running; FinishHandler clears it and
        /// sends one more request for the latest rectangle.
        /// </summary>
        private bool _mapDirty;

        /// <summary>
        /// Raised with each answer to a towers map request.
        /// </summary>
        public event System.Action<GetTowersMapCmd> TowersLocationUpdated;

        public GlobalMapContext()
        {
            Sectors = new ObservableSet<GlobalMapSectorContext, UserNote>(n => n.Id);
            Locations = new ObservableSet<GlobalMapLocationContext, LocationNote>(n => n.Id);
            TowerLocations = new ObservableSet<GlobalMapTowerLocationContext, LocationNote>(n => n.Id);
            TowerLocationsArea = new ObservableSet<GlobalMapTowerLocationAreaContext, LocationNote>(n => n.Id);
            Raids = new ObservableSet<GlobalMapRaidLocationContext, RaidLocation>(n => n.Id);
            Units = new ObservableSet<GlobalMapUnitContext, Unit>(n => n.UnitId);
            AllianceCities = new ObservableSet<GlobalMapAllianceCityContext, LocationNote>(n => n.Id);
            AllianceCityPlaces = new ObservableSet<GlobalMapAllianceCityPlaceContext, GlobalMapAllianceCityPlaceContext.State>(s => s.UniqueKey);
            
            // Coordinates typed into the input go through GoToPosition and SetPosition, so they
            // move the position of whichever mode is active.
            MapPosInputContext = new MapPosContext().Set(GoToPosition);

            // A change to either rectangle or to the alliance city state requests new map data,
            // and a change to either position updates MapCoordinates.
            CurrentRect.OnChange += RefreshMap;
            CurrentTowersRect.OnChange += RefreshMap;
            AllianceCityState.OnChange += RefreshMap;
            CurrentPosition.OnChange += OnChangeCurrentPosition;
            CurrentTowersPosition.OnChange += OnChangeCurrentPosition;
        }

        /// <summary>
        /// Moves only the position of the active mode; the other mode keeps its own position until
        /// InvertMapMode copies one across.
        /// </summary>
        public void SetPosition(MapPosStruct pos)
        {
            if (GlobalMapMode.Value == GlobalMapStates.Normal)
            {
                CurrentPosition.Set(pos);
            }
            else
            {
                CurrentTowersPosition.Set(pos);
            }
        }

        /// <summary>
        /// The cast reaches the IContext implementation, so callers holding this type can enable or
        /// disable it directly.
        /// </summary>
        public void Enable()
        {
            ((IContext) this).Enable();
        }

        public void Disable()
        {
            ((IContext) this).Disable();
        }

        public void Clear()
        {
            Sectors.Clear();
            Locations.Clear();
            TowerLocations.Clear();
            TowerLocationsArea.Clear();

            Raids.Clear();
            Units.Clear();
            AllianceCities.Clear();
            AllianceCityPlaces.Clear();
        }

        protected override void OnEnabled()
        {
            Sectors.EnableChildren();
            Locations.EnableChildren();
            TowerLocations.EnableChildren();
            TowerLocationsArea.EnableChildren();

            Raids.EnableChildren();
            Units.EnableChildren();
            AllianceCities.EnableChildren();
            AllianceCityPlaces.EnableChildren();
            // Requests data for the current rectangle as soon as the map is shown again.
            RefreshMap();
        }

        protected override void OnDisabled()
        {
            Sectors.DisableChildren();
            Locations.DisableChildren();
            TowerLocations.DisableChildren();
            TowerLocationsArea.DisableChildren();

            Raids.DisableChildren();
            Units.DisableChildren();
            AllianceCities.DisableChildren();
            AllianceCityPlaces.DisableChildren();

            // Global map popups are closed so that no menu stays open for a hidden map.
            HideAllMenus();
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Raids.LocationsChanged);

            Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);
            Subscriber.Enable<Unit>(user.Units.OnUnitRemoved);
            Subscriber.Enable<Unit>(user.Units.OnUnitAdded);
        }

        protected override void Refresh(UserReadContext user)
        {
            UserPosition.Set(user.MapPos);

            // Raids are filtered by CurrentRect, the Normal mode rectangle, even while the towers
            // mode is shown.
            FillRaidLocations(user);
            FillUnits(user);
        }

        public void RefreshMap()
        {
            if (!AppModel.IsActive || (!Enabled))
                return;

            // Coalesces refreshes: for example, if the rectangle changes three times while a
            // request is running, only _mapDirty is set, and FinishHandler sends a single
            // follow-up request with the last rectangle.
            if (_mapDirty || CommandExecuting.Value)
            {
                _mapDirty = true;
                return;
            }

            if (GlobalMapMode.Value == GlobalMapStates.Normal)
            {
                // A rectangle with no area, such as before the view has reported its size, sends
                // no request.
                if (CurrentRect.Value.Square() <= 0)
                    return;

                var cmd = new GetMapCmd(CurrentRect.GetRect())
                    .IfStarting(StartHandler)
                    .IfOk(OKHandler)
                    .IfFinished(FinishHandler);

                cmd.Execute();

                using (var user = AppModel.ReadUser()) //this line is added to make raid locations reactive to move(the problem is in viewdata context changed call) 
                    FillRaidLocations(user); 
            }
            else if(GlobalMapMode.Value == GlobalMapStates.Towers)
            {
                // In towers mode only the towers request is sent, and raid locations are not
                // refilled.
                if (CurrentTowersRect.Value.Square() > 0)
                {
                    var cmd = new GetTowersMapCmd(CurrentTowersRect.GetRect()).IfStarting(StartHandler).IfOk(OKTowersHandler).IfFinished(FinishHandler);
                    cmd.Execute();
                }
            }
        }

        private void FillRaidLocations(UserReadContext user)
        {
            Raids.Set(user.Raids.FilterLocations(CurrentRect));
        }

        private void FillUnits(UserReadContext user)
        {
            // Takes every moving unit of any type, owner and order; the query below keeps those
            // aimed at a user (TargetUserId not 0) that either carry troops with any order except
            // Bunker or carry a trading payload.
            var units = user.Units.GetUnits(UnitFilterTypeId.Any, UnitFilterStateId.Moving, UnitFilterOwnerId.Any, TroopsOrderId.All);

            // For example, a moving unit with a Bunker order and no trading payload is left out,
            // while a trading unit with a target is shown.
            var unitsWithTarget =
                from unit in units
                where 
                    unit.TargetUserId != 0 &&
                    (
                        (unit.TroopsPayload != null && unit.TroopsPayload.Order != TroopsOrderId.Bunker) || 
                        (unit.TradingPayload != null)
                    )
                select unit;

            Units.Set(unitsWithTarget);
        }

        /// <summary>
        /// Shared by both map and towers requests, so CommandExecuting covers whichever request is
        /// in flight.
        /// </summary>
        private void StartHandler(WrapperCmd<MapOutput> c)
        {
            CommandExecuting.Set(true);
        }

        private void FinishHandler(WrapperCmd<MapOutput> c)
        {
            CommandExecuting.Set(false);

            // Only a refresh that was deferred during this request causes a new one.
            if (!_mapDirty)
                return;

            _mapDirty = false;
            RefreshMap();
        }

        /// <summary>
        /// A null list in the answer passes null to each set; notes without a MapPos are dropped,
        /// and a note whose flags match several filters appears in several sets.
        /// </summary>
        private void OKHandler(WrapperCmd<MapOutput> c)
        {
            Sectors.Set(c.Dto.UserNotes == null ? null : c.Dto.UserNotes.Where(un => un.MapPos != null)); 
            Locations.Set(c.Dto.LocationNotes == null ? null : c.Dto.LocationNotes.Where(ln => (ln.MapPos != null && ln.IsMine)));
            TowerLocations.Set(c.Dto.LocationNotes == null ? null : c.Dto.LocationNotes.Where(ln => ln.MapPos != null && ln.IsTower));
            AllianceCities.Set(c.Dto.LocationNotes == null ? null : c.Dto.LocationNotes.Where(ln => ln.MapPos != null && ln.IsCity));
            // While the map places the alliance's city, its places are the free city places shown.
            AllianceCityPlaces.Set(AllianceCityState.Value == null ? null
                : AppModel.Map.GetAllianceCityMap(CurrentRect.GetRect()).Select(pos => new GlobalMapAllianceCityPlaceContext.State(pos)));
        }

        private void OKTowersHandler(WrapperCmd<MapOutput> c)
        {
            // The lists are materialized with ToList before they are handed to the sets.
            var tl = c.Dto.LocationNotes == null ? null : c.Dto.LocationNotes.Where(ln => ln.MapPos != null && ln.IsTower).ToList();
            TowerLocations.Set(tl);
            // Only towers held by an alliance (OccupantAllianceId above 0) get an area, and areas
            // are cleared if the mode left Towers before the answer arrived.
            var areasTl = c.Dto.LocationNotes == null ? null : c.Dto.LocationNotes.Where(ln => ln.MapPos != null && ln.IsTower && ln.OccupantAllianceId.HasValue && ln.OccupantAllianceId.Value > 0).ToList();
            TowerLocationsArea.Set(GlobalMapMode.Value == GlobalMapStates.Towers ? areasTl : null);
            // Copying the delegate first keeps the null check and the call on the same handler
            // list; the cast holds because this handler is only attached to GetTowersMapCmd.
            var towersLocationUpdated = TowersLocationUpdated;
            if (towersLocationUpdated != null)
                towersLocationUpdated((GetTowersMapCmd) c);
        }

        private void OnChangeCurrentPosition()
        {
            // InvertMapMode copies the position before switching the mode, so when this runs
            // during a switch both positions already hold the same value and MapCoordinates does
            // not jump.
            MapCoordinates.Set(GlobalMapMode.Value == GlobalMapStates.Normal ? CurrentPosition.Value : CurrentTowersPosition.Value);
        }
            
        #region Interface

        public void OnGoHomeClick()
        {
            // Both positions are set so that home is centred in either mode.
            CurrentPosition.Set(UserPosition.Value);
            CurrentTowersPosition.Set(UserPosition.Value);
        }

        public void OnGoToDemoUserClick()
        {
            // Moves the Normal map to a default-constructed position; the towers position is left
            // unchanged.
            CurrentPosition.Set(new MapPosStruct());
        }

        public void OnNotes()
        {
            if (!AppModel.IsActive)
                return;
            
            AppViewModel.Forms.Open(FormType.MailFriendsForm, new MailFriendsContext.State());
        }

        public void OnSwitchModeClick()
        {
            InvertMapMode();
        }

        public void OnGoMapOwnSector()
        {
            // Switches the mode before the map is opened, so the map opens in the toggled mode.
            InvertMapMode();
            AppViewModel.MainScene.OpenMap();
        }

        /// <summary>
        /// The position of the mode being left is copied into the other mode before the switch, so
        /// the view stays on the same spot.
        /// </summary>
        public void InvertMapMode()
        {
            switch (GlobalMapMode.Value)
            {
                case GlobalMapStates.Normal:
                    CurrentTowersPosition.Set(CurrentPosition.Value);
                    GlobalMapMode.Set(GlobalMapStates.Towers);
                    break;
                case GlobalMapStates.Towers:
                    CurrentPosition.Set(CurrentTowersPosition.Value);
                    GlobalMapMode.Set(GlobalMapStates.Normal);
                    break;
            }
        }

        public void HideAllMenus()
        {
            foreach (PopupType popupType in PopupTypesHelper.GlobalMapPopupTypes)
                AppViewModel.Popups.Close(popupType);
        }

        private void GoToPosition(int x, int y)
        {
            SetPosition(new MapPosStruct { X = x, Y = y });
        }
        #endregion
    }
}
