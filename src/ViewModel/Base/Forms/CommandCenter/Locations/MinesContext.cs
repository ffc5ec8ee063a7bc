/*
 * Builds the list of plain mine locations where the user's units currently sit, asking the server
 * for any such location that is missing from the local cache. Refresh gathers occupied location
 * ids from the units and collects those absent from CachedLocations. ValidateUnknownLocations
 * drops ids already requested within the last 30 seconds, and the fetch marks the context dirty on
 * success so Refresh runs again. Request times live in a static dictionary shared by every
 * instance. Finally Locations is rebuilt and each item gets the unit to open, while IsLoading and
 * IsEmpty tell apart an empty list that is waiting for a fetch from one that is truly empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Gameplay.Map;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.CommandCenter.Locations;

namespace Assets.ViewModel.Base.Forms.CommandCenter.Locations
{
	public class MinesContext : RefreshableContext
	{
		private static readonly TimeSpan UpdateTimeout = TimeSpan.FromSeconds(30);

		public readonly ContextList<LocationItemContext> Locations = new ContextList<LocationItemContext>();
		public readonly BoolProperty                     IsEmpty   = new BoolProperty();
		public readonly BoolProperty                     IsLoading = new BoolProperty();

		/// <summary>
		/// Location id to the server time it was last requested; static, so every MinesContext
		/// shares the throttle, and null until the first request.
		/// </summary>
		private static Dictionary<long, DateTime> _lastUpdateByLocationId;

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Locations.LocationsChanged);
			Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			var               loadingStarted    = false;
			// Keyed by location id; every item built below comes from these keys, so the lookup in
			// the loop further down always finds its unit.
			Dictionary<long, Unit> unitsByLocationId = user.Units.FindInOccupatedLocationUnits();

			List<Location> cachedLocations = user.Locations.CachedLocations;
			List<long>     unknownLocationIds;

			if (cachedLocations != null)
			{
				unknownLocationIds = null;
				foreach (var ownedLocation in unitsByLocationId.Keys)
				{
					if (cachedLocations.Find(l => l.Id == ownedLocation) == null)
					{
						// Created lazily, so the list stays null when every occupied location is
						// already cached; both the validation and the check below accept null.
						unknownLocationIds = unknownLocationIds ?? new List<long>();
						unknownLocationIds.Add(ownedLocation);
					}
				}
			}
			else
			{
				// With no cache at all, every occupied location counts as unknown.
				unknownLocationIds = unitsByLocationId.Keys.ToList();
			}

			ValidateUnknownLocations(unknownLocationIds);

			if (unknownLocationIds != null && unknownLocationIds.Count > 0)
			{
				// On success the context is marked dirty, so the next Refresh sees the newly
				// cached locations.
				new GetOwnLocationsCmd(unknownLocationIds)
					.IfOk(cmd => MarkAsDirty())
					.Execute();

				_lastUpdateByLocationId = _lastUpdateByLocationId ?? new Dictionary<long, DateTime>();
				foreach (var locationId in unknownLocationIds)
					_lastUpdateByLocationId[locationId] = AppModel.ServerTime.UtcNow;

				loadingStarted = true;
			}

			SetLocations(user, unitsByLocationId);

			foreach (var location in Locations)
				location.SetUnitIdToOpen(unitsByLocationId[location.LocationRef.Get(user).Id].UnitId);

			// Example: no items and a fetch started gives IsLoading true and IsEmpty false; no
			// items and nothing fetched gives IsEmpty true.
			var locationsEmpty = Locations.Count == 0;
			IsLoading.Set(locationsEmpty && loadingStarted);
			IsEmpty.Set(locationsEmpty && !loadingStarted);
		}

		protected virtual void SetLocations(UserReadContext user, Dictionary<long, Unit> occupiedLocations)
		{
			Locations.GetSetter(GetLocations(user, occupiedLocations)).Set<LocationItemContext>(user);
		}

		protected virtual bool Filter(Location location)
		{
			// Keeps only mines without dynamic mine data.
			return location.GameData.MineData != null && location.GameData.MineData.DynamicMineData == null;
		}

		protected virtual IEnumerable<Location> GetSortedLocations(UserReadContext user, Dictionary<long, Unit> occupiedLocations)
		{
			return GetLocations(user, occupiedLocations).OrderBy(location => location.Id);
		}

		protected IEnumerable<Location> GetLocations(UserReadContext user, IDictionary<long, Unit> occupiedLocations)
		{
			return user.Locations.CachedLocations.Where(l => occupiedLocations.ContainsKey(l.Id) && Filter(l));
		}

		private void ValidateUnknownLocations(List<long> unknownLocationIds)
		{
			if (unknownLocationIds == null || unknownLocationIds.Count == 0)
				return;

			if (_lastUpdateByLocationId == null || _lastUpdateByLocationId.Count == 0)
				return;

			// Indexes are collected rather than ids and removed from the highest down, so earlier
			// indexes stay valid; with indexes 1 and 3, index 3 goes first, then index 1.
			var idsToRemove = new List<int>();
			for (var i = 0; i < unknownLocationIds.Count; i ++)
			{
				var locationId = unknownLocationIds[i];
				if (!_lastUpdateByLocationId.ContainsKey(locationId))
					continue;

				// Example: requested at time t and now t+20s gives t+30s > now, so the id is
				// skipped; at t+40s it stays and is requested again.
				if (_lastUpdateByLocationId[locationId].Add(UpdateTimeout) > AppModel.ServerTime.UtcNow)
				{
					idsToRemove.Add(i);
				}
			}

			if (idsToRemove.Count == 0)
				return;

			for (var i = idsToRemove.Count - 1; i >= 0; i--)
				unknownLocationIds.RemoveAt(idsToRemove[i]);
		}
	}
}
