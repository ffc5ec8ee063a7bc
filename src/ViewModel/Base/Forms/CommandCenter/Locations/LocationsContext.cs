/*
 * Lists the mine locations the user's units occupy, fetching any that are not yet cached. Refresh
 * maps occupied location ids to units and collects the ids missing from the cache, or all of them
 * when there is no cache. It sends one request for those ids, and a successful reply marks the
 * context dirty so Refresh runs again. It then shows the cached locations that have mine data,
 * ordered by id, each set to open its occupying unit. IsLoading and IsEmpty are derived from the
 * list size and whether a request went out.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.CommandCenter.Locations
{
    public class LocationsContext : RefreshableContext
    {
        public readonly Collection<LocationItemContext> LocationsList = new Collection<LocationItemContext>();
        public readonly BoolProperty IsEmpty = new BoolProperty();
        public readonly BoolProperty IsLoading = new BoolProperty();

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Locations.LocationsChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            var isLoadingNow = false;

            var occupiedLocations = user.Units.FindInOccupatedLocationUnits();
            var cachedLocations = user.Locations.CachedLocations;
            List<long> requestLocations = null;

            if (cachedLocations != null)
            {
                foreach (var ownedLocation in occupiedLocations.Keys)
                {
                    // Ids already in the cache need no request.
                    if (cachedLocations.Find(l => l.Id == ownedLocation) != null)
                        continue;

                    if (requestLocations == null)
                        requestLocations = new List<long>();

                    requestLocations.Add(ownedLocation);
                }
            }
            else
            {
                // With no cache at all, every occupied location is requested.
                requestLocations = occupiedLocations.Keys.ToList();
            }

            if (requestLocations != null && requestLocations.Count > 0)
            {
                // A successful reply queues another Refresh, so the new locations appear once they
                // are cached.
                new GetOwnLocationsCmd(requestLocations).IfOk(cmd => { MarkAsDirty(); }).Execute();
                isLoadingNow = true;
            }

            // Keeps only cached locations whose ids are occupied and that have mine data, and sets
            // each item to open the unit found for that location's id.
            LocationsList.Set(user.Locations.CachedLocations.Where(l => occupiedLocations.ContainsKey(l.Id) && l.GameData.MineData != null).OrderBy(location => location.Id).Select(
                location => ContextUtils.Make<LocationItemContext, Location>(user, location).SetUnitIdToOpen(occupiedLocations[location.Id].UnitId)));
            // An empty list during a request shows loading rather than empty, and a non-empty list
            // clears both flags.
            IsLoading.Set(LocationsList.Count != 0 ? false : isLoadingNow);
            IsEmpty.Set(LocationsList.Count == 0 && !isLoadingNow);
        }
    }
}
