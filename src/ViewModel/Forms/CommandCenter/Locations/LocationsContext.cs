/*
 * Lists the mines the user occupies. Subscribing registers for LocationsChanged and sends
 * GetOwnLocationsCmd with the ids of locations that hold the user's units, and IsLoading holds
 * refreshes off while the command runs. Refresh builds one row per cached location that this user
 * occupies and that appears in the unit map, ordered by id. Each row is told which unit to open.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Logging;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Forms.CommandCenter.Locations
{
    public class LocationsContext : RefreshableContext
    {
        public readonly Collection<LocationItemContext> LocationsList = new Collection<LocationItemContext>();
        public readonly BoolProperty IsEmpty = new BoolProperty();
        public readonly BoolProperty IsLoading = new BoolProperty();

        /// <summary>
        /// Keyed by location id and filled by FindInOccupatedLocationUnits. Refresh uses it both to
        /// filter locations and to pick each row's unit id.
        /// </summary>
        private Dictionary<long, Unit> _locationsDir;

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Locations.LocationsChanged);
            LoadOwnLocation(user);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Skips rebuilding while the command is still running. IsLoading is set back to false
            // only when the command succeeds.
            if(IsLoading)
            {
                return;
            }
            LocationsList.Set(user.Locations.CachedLocations
                                                .Where(location => location.GameData.OccupantUserId.HasValue
                                                                   && location.GameData.OccupantUserId == AppModel.UserId
                                                                   && _locationsDir.ContainsKey(location.Id))
                                                .OrderBy(location => location.Id)
                                                .Select(location => ContextUtils.Make<LocationItemContext, Location>(user, location).SetUnitIdToOpen(_locationsDir[location.Id].UnitId)));
            // IsEmpty is true when no location passed the filter.
            IsEmpty.Set(LocationsList.Count == 0);
        }

        #region Network

        private void LoadOwnLocation(UserReadContext user)
        {
            _locationsDir = user.Units.FindInOccupatedLocationUnits();

            new GetOwnLocationsCmd(CreateLocationIdslist(_locationsDir))
                .IfStarting(cmd => IsLoading.Set(true))
                .IfOk(cmd => IsLoading.Set(false))
                .Execute();
        }

        private static IEnumerable<long> CreateLocationIdslist(Dictionary<long, Unit> locationsDir)
        {
            // Copies the location ids into a list for the command.
            return locationsDir.Select(loc => loc.Key).ToList();
        }
        #endregion
    }
}
