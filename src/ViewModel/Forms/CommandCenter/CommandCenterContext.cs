/*
 * Drives the command center form. A tab index selects one child tab context, only that tab is
 * enabled, and the form also shows four troop totals. Refresh picks the tab: it forces the info
 * tab when the quest check passes and otherwise uses the tab stored in State. It then recomputes
 * the totals from the user's units, alliance towers and troops. TabIndexOnChange is the one place
 * that swaps tabs, and it writes the choice back into State, so the same State reopens on the last
 * tab. Going back also removes a directly preceding troop sending form from the history.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Forms.CommandCenter.Contacts;
using Assets.ViewModel.Forms.CommandCenter.Locations;
using Assets.ViewModel.Forms.CommandCenter.MovingUnits;
using Assets.ViewModel.Forms.CommandCenter.TroopsInSector;
using Assets.ViewModel.Forms.CommandCenter.UnitsAtFront;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.CommandCenter
{
    public class CommandCenterContext : FormContext<CommandCenterContext.State>
    {
        /// <summary>
        /// These numbers are the TabIndex values. Refresh and TabIndexOnChange cast between the
        /// two.
        /// </summary>
        public enum Tab
        {  
            Info = 0,
            TroopsInSector = 1,  
            UnitsAtFront = 2,  
            MovingUnits = 3,  
            Mines = 4, 
        }

        public class State
        { 
            public Tab TabToOpen; 
            public int ScrollToSceneObjectTypeId; 
            public UserRef<SceneObject> ObjectRef; 
            public int? SlotId; 

            public State()
            {
            }

            public State(UserRef<SceneObject> sceneObjectRef)
            {
                ObjectRef = sceneObjectRef;
            }
        }

        public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext();
        public readonly TroopsInSectorContext TroopsInSector = new TroopsInSectorContext();
        public readonly MovingUnitsContext MovingUnits = new MovingUnitsContext();
        public readonly UnitsAtFrontContext UnitsAtFront = new UnitsAtFrontContext();
        public readonly ContactsContext Contacts = new ContactsContext();
        public readonly LocationsContext Locations = new LocationsContext();

        public readonly StringProperty CastleGarrisonCount = new StringProperty();
        public readonly StringProperty FrontGarrisonCount = new StringProperty();
        public readonly StringProperty MovingUnitsCount = new StringProperty();
        public readonly StringProperty LocationsGarrisonCount = new StringProperty();

        /// <summary>
        /// The single enabled tab. The form's enable and disable pass only to it.
        /// </summary>
        private Assets.ViewModel.Common.Contextes.Core.IContext _currentTab;
        public readonly Property<int> TabIndex = new Property<int>();

        protected override void Initialize(UserReadContext user)
        {
            // Every later TabIndex change goes through TabIndexOnChange.
            TabIndex.OnChange += TabIndexOnChange;
            TitleText.SetLocalizedValue("forms-commandCenter-hearedTitle");
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Units.OnUnitStateChanged);
            Subscriber.Enable(user.Units.OnUnitAdded);
            Subscriber.Enable(user.Units.OnUnitRemoved);
        }

        protected override void EnableChildren()
        {
            if ( _currentTab != null )
                _currentTab.Enable();
        }

        protected override void DisableChildren()
        {
            if ( _currentTab != null )
                _currentTab.Disable();
        }

        protected override void Refresh(UserReadContext user)
        {
            // Without static data the form refuses to refresh while the app is active. When the
            // app is not active, it carries on.
            if ( AppModel.IsActive && StaticData.Current == null )
                throw new System.InvalidOperationException( "Cannot init CommandCenter without StaticData" );

            CheckEmptyState();

            // Forcing the info tab overrides CurrentState.TabToOpen. Because TabIndexOnChange
            // writes the index back, the stored tab becomes Info as well.
            if ( QuestsUtils.CheckTargetBuilding( 110 ) )
            {
                if ( TabIndex != 0 )
                    TabIndex.Set(0);
                else TabIndexOnChange();
                // set info tab, because only this tab contains quest
            }
            else
            {
                int tabToOpen = (int)CurrentState.TabToOpen;

                if ( tabToOpen != TabIndex )
                    TabIndex.Set(tabToOpen);
                else TabIndexOnChange(); // event doesn't call if 0 == 0, but we should anyway
            }

            SetGarrisonsCount(user);
        }

        protected void SetGarrisonsCount(UserReadContext user)
        {
            // The ids are the keys of the units found in occupied locations.
            IEnumerable<long> locationIds = CreateLocationIdslist(user.Units.FindInOccupatedLocationUnits());
            if ( user.Alliance.UserInAlliance )
            {
                IEnumerable<long> towerIds = user.Alliance.Towers.OccupiedTowerIds;
                // Occupied alliance towers are left out of the locations total. For example, ids
                // 5, 7 and 9 with tower 7 leave 5 and 9.
                locationIds = locationIds.Where(location => !towerIds.Contains(location));
            }

            // Each remaining id is looked up again in FindInLocationUnits, and the troop
            // capacities are summed. With no locations the total is 0.
            long locationsGarrisonCount = locationIds.Sum(locId => user.Units.FindInLocationUnits()[locId].TroopsPayload.Troops.Capacity());
            LocationsGarrisonCount.Set( locationsGarrisonCount );

            FrontGarrisonCount.Set( GetGarrisonCount( user, UnitFilterStateId.InOtherSector ) );
            // The castle total adds the user's own troops, allied troops in the sector and troops
            // in the bunker. For example, 100 + 40 + 10 gives 150.
            CastleGarrisonCount.Set( user.Troops.Get().Capacity() + user.Units.GetAllyTroopsInSectorAmount() + user.Units.GetTroopsInBunkerAmount());
            MovingUnitsCount.Set( GetGarrisonCount( user, UnitFilterStateId.Moving ) );
        }

        private long GetGarrisonCount(UserReadContext user, UnitFilterStateId state)
        {
            // Counts only this user's troop units in the given state, under every order. With no
            // units the result is 0.
            List<Unit> units = user.Units.GetUnits(UnitFilterTypeId.Troops, state, UnitFilterOwnerId.ThisUser, TroopsOrderId.All);
            long count = 0;
            foreach(Unit unit in units)
                count += unit.TroopsPayload.Troops.Capacity();
            return count;
        }

        private IEnumerable<long> CreateLocationIdslist(Dictionary<long, Unit> locationsDir)
        {
            // ToList takes a snapshot, so the later Where and Sum run over a fixed set of ids.
            return locationsDir.Select(loc => loc.Key).ToList();
        }

        private IContext GetTabContext(Tab tab)
        {
            //  Switch tabs  
            switch ( tab )  
            {  
                case Tab.Info:
                    // The info tab is set up again on every switch to it, using the current
                    // object, the slot and the form's title property.
                    BuildingInfo.Set(CurrentState.ObjectRef, TitleText, CurrentState.SlotId);
                    return BuildingInfo;
                case Tab.TroopsInSector:
                    return TroopsInSector;
                case Tab.MovingUnits:
                    return MovingUnits;
                case Tab.UnitsAtFront:
                    return UnitsAtFront;
                case Tab.Mines:
                    return Locations;
                // An unknown index yields no tab, and TabIndexOnChange then enables nothing.
                default:
                    return null;
            }
        }

        private void TabIndexOnChange()
        {
            // Writing the tab back into State keeps a later Refresh from returning to an older
            // tab.
            CurrentState.TabToOpen = (Tab)TabIndex.Value;

            // The old tab is disabled before the new one is enabled, so at most one tab is active.
            // Switching to the same tab disables it and then enables it again.
            if ( _currentTab != null )
                _currentTab.Disable();

            _currentTab = GetTabContext(CurrentState.TabToOpen);

            if ( _currentTab != null )
                _currentTab.Enable();
        }

        public override void OnBackClick()
        {
            var previous = AppViewModel.Forms.PreviousForm;
            // A troop sending form directly behind this one is removed from the form history
            // before the normal back handling runs.
            if ( previous != null && previous.Type == FormType.TroopsSendingForm)
                AppViewModel.Forms.RemovePrevious();

            base.OnBackClick();
        }

    }
}
