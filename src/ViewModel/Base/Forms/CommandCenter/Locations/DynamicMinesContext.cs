/*
 * Lists only locations that carry dynamic mine data and fills each slot with a DynamicMineContext.
 * Locations are ordered by the model's collection stop time, earliest first.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.CommandCenter.Locations
{
	public class DynamicMinesContext : MinesContext
	{
		protected override void SetLocations(UserReadContext user, System.Collections.Generic.Dictionary<long, Unit> occupiedLocations)
		{
            // The setter is built from the sorted sequence, so the list order follows the stop
            // times.
            var context = Locations.GetSetter(GetSortedLocations(user, occupiedLocations));
			context.Set<DynamicMineContext>(user);
		}

        protected override System.Collections.Generic.IEnumerable<Location> GetSortedLocations(UserReadContext user, System.Collections.Generic.Dictionary<long, Unit> occupiedLocations)
        {
            return GetLocations(user, occupiedLocations).OrderBy(location => OrderByTime(user, location));
        }

        private static long OrderByTime(UserReadContext user, Location location)
        {
            // Non-dynamic locations and mines without a stop time get key 0, so they sort before
            // any mine with a known stop time; OrderBy is stable, so they keep their relative
            // order.
            if (location == null || !location.IsDinamicMine) 
                return 0;

            Resources resources;
		    bool unlimitedMining;
            var time = user.Locations.GetDynamicMineCollectionStopTime(location, out resources, out unlimitedMining);
            return !time.HasValue ? 0 : time.Value.Ticks;
        }

        protected override bool Filter(Location location)
        {
            // Requires both mine data and its dynamic part, so plain mines are excluded.
            return location.GameData.MineData != null && location.GameData.MineData.DynamicMineData != null;
        }
	}
}
