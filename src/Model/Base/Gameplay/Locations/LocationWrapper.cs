/*
 * Merges location data from the server into the cached list and the location notes, and records
 * radar snapshot details. Each update ends by enqueuing a single event, so listeners see one batch
 * rather than one notification per location.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.SectorScene;
using Assets.Model.Gameplay.Units;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Misc;


namespace Assets.Model.Base.Gameplay.Locations
{
	public class LocationWrapper : LocationWrapperReadOnly
	{
		#region Init

		public LocationWrapper(User user, SectorWrapper sector)
			: base(user, sector)
		{
		}

		#endregion

		/// <summary>
		/// Locations are matched by Id. Unknown ones are appended, and known ones are updated in
		/// place, so existing references to cached Location objects stay valid. Notes are refreshed
		/// for every input either way, and an empty list still fires LocationsChanged.
		/// </summary>
		public void UpdateLocations(List<Location> locations)
		{
			foreach (var location in locations)
			{
				var index = CachedLocations.FindIndex(l => l.Id == location.Id);
				if (index == -1)
				{
					CachedLocations.Add(location);
				}
				else
				{
					CachedLocations[index].Update(UserEditContext.Current, location);
				}

				AppModel.LocationNotes.Update(location);
			}

			LocationsChanged.Enqueue();
		}

		public void UpdateRadarLocations(int radarLevel, MapOutput mapOutput, bool fromCache)
		{
			AppModel.LocationNotes.Update(mapOutput.LocationNotes);
			AppModel.UserNotes.Update(mapOutput.UserNotes);

			// Replays from cache refresh the notes but keep the earlier radar level, id list and
			// timestamp.
			if (!fromCache)
			{
				CachedRadarLevel = radarLevel;
				CachedRadarLocationsIds = mapOutput.LocationNotes.Select(l => l.Id).ToList();
				RadarLocationsLastUpdate = AppModel.ServerTime.UtcNow;				
			}

			RadarLocationLoaded.Enqueue();
		}
	}
}
