/*
 * Tracks collection progress for a dynamic mine: resources collected so far against the smaller of
 * the collection capacity and the mine's total resources. It also runs two countdowns.
 * MaxCollectionTime counts down to the model's collection stop time, while StopTime counts down to
 * FreeFrom plus the configured mining delay, cached between refreshes. Collection is never
 * reported as available from this context.
 */
using System;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Locations.Mines;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.CommandCenter.Locations
{
	public class DynamicMineProgressContext : LocationProgressBaseContext
	{
		public readonly IntProperty Capacity = new IntProperty();
		public readonly IntProperty CollectedResources = new IntProperty();

		private DateTime? _stopTime;
		private DateTime? _stopTimeFreeFrom;

		private DateTime? GetStopTimeValue(Location location)
		{
			// The stop time is cached per FreeFrom value, so it is recomputed when FreeFrom
			// changes.
			if (location == null) return null;

			var datesValue = location.GameData.MineData.DynamicMineData.FreeFrom;
			// When FreeFrom is unchanged the cached value is returned; a null FreeFrom is
			// recomputed on every call because _stopTime then stays null.
			if (_stopTime != null && datesValue == _stopTimeFreeFrom) return _stopTime;
			_stopTimeFreeFrom = datesValue;
			_stopTime = null;
			// With a 24-hour delay, a FreeFrom of 10:00 gives a stop time of 10:00 on the next
			// day.
			if (datesValue != null) _stopTime = ((DateTime) datesValue).AddHours(AppModel.Settings.Features.DynamicMines.GetMiningDelayHours());

			return _stopTime;
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			Update(user);
			// Without a live location only the base update runs, and both countdowns keep their
			// previous values.
			if (LocationRef.IsNull) return;

		    bool unlimitedMining;
		    Resources resources;
            var location = LocationRef.Get(user);
            var stopTime = user.Locations.GetDynamicMineCollectionStopTime(location, out resources, out unlimitedMining);

		    MaxCollectionTime.Set(ValidateTime(stopTime.HasValue ? stopTime.Value - AppModel.ServerTime.UtcNow : (TimeSpan?)null));
			// A missing stop time falls back to default(DateTime), so ValidateTime receives a
			// large negative span.
			StopTime.Set(ValidateTime((GetStopTimeValue(location) ?? default(DateTime)) - AppModel.ServerTime.UtcNow));
		}

		protected override void GetProgressParameters(UserReadContext user, out double collectedResources, out double limitResources, out float progressValue)
		{
			var location = LocationRef.Get(user);
		    int minimumCapacity = location != null ? (int)user.Locations.GetDynamicMineMaxCollectedCapacity(location) : 0;

			collectedResources = location != null ? user.Locations.GetDynamicMineCollectedResources(location) : 0;
            // The limit is whichever is smaller: capacity 800 and total 1000 give 800, and 200
            // collected then shows 0.25 progress; without a location the limit is 1 and progress
            // is 0.
            limitResources = location != null ? Math.Min(minimumCapacity, location.GameData.MineData.ResourceTotal) : 1;
            progressValue = (float)(collectedResources / limitResources);

			Capacity.Set(minimumCapacity);
			// The collected amount is truncated to int for display.
			CollectedResources.Set((int)collectedResources);
		}

		protected override bool IsAvailableToCollect(UserReadContext user)
		{
			return false;
		}
	}
}
