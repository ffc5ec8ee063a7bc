/*
 * Gives a read-only view over a user's cached locations, plus derived mine timing, resource and
 * antigen transfer figures. Locations are looked up by id in a list that a subclass fills. Static
 * mines are computed from find time, lifetime and last collection. Dynamic mines are computed from
 * the occupying unit's troop capacity and the mine's mining speed. Most results read
 * AppModel.ServerTime.UtcNow, so they change between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Events;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Locations.Mines;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.SectorScene;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Units;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.SectorScene;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Locations.Notes;


namespace Assets.Model.Base.Gameplay.Locations
{
  public abstract class LocationWrapperReadOnly
  {
	public static readonly TimeSpan UpdateTimeOut = TimeSpan.FromMinutes(5);

	/// <summary>
	/// Only the constructor assigns this list; subclasses add to it and update its entries in
	/// place.
	/// </summary>
	public List<Location> CachedLocations { get; private set; }
	public int            CachedRadarLevel { get; protected set; }
	/// <summary>
	/// Ids from the last radar load that did not come from cache; null until such a load happens.
	/// </summary>
	public List<long>     CachedRadarLocationsIds { get; protected set; }

	public DateTime RadarLocationsLastUpdate { get; protected set; }

	protected UserAccount  AccountData;
	protected UserGameData GameData;

	public UserEvent RadarLocationLoaded = new UserEvent("LocationWrapper.RadarLocationLoaded");

	public UserEvent LocationsChanged = new UserEvent("LocationWrapper.LocationsChanged");

	protected LocationWrapperReadOnly(User user, SectorWrapper sector)
	{
		CachedLocations = new List<Location>();
		CachedRadarLevel = 0;

		GameData = user.GameData.MustBeUpdatable();
		AccountData = user.GameData.Account.MustBeUpdatable();
	}

	/// <summary>
	/// Linear search that returns the first match, or null for an unknown id.
	/// </summary>
	public Location this[long locationId]
	{
		get { return CachedLocations.FirstOrDefault(l => l.Id == locationId); }
	}

	/// <summary>
	/// Searches the given location's own unit list for a unit that is in the target sector, owned
	/// by ownerId and aimed at targetId as a user-or-location target. Returns null when none
	/// matches.
	/// </summary>
	public Unit FindInSectorUnit(Location location, long ownerId, long targetId)
	{
		return location.GameData.WorldData.Units.Find(u => u.StateInTargetSector != null && u.OwnerUserId == ownerId
												   && u.TargetUserId == targetId
												   && u.TargetTypeId == MapObjectTypeId.UserOrLocation);
	}

	/// <summary>
	/// Only a level strictly below 50 gets the lower-level limit; level 50 itself uses the other
	/// limit.
	/// </summary>
	public int GetTowerUpdateLimit()
	{
		if (AccountData.Level < 50)
			return StaticData.Current.AllianceData.MaximumTowerUpdatesBelow50Level;
		return StaticData.Current.AllianceData.MaximumTowerUpdatesAbove50Level;
	}

	/// <summary>
	/// Null or empty input gives a new empty list. Unknown ids are dropped, the input order is
	/// kept, and duplicate ids give duplicate entries.
	/// </summary>
	public List<Location> GetByIds(ICollection<long> ids)
	{
		if (ids == null || ids.Count == 0)
			return new List<Location>();
		return ids.Select(id => this[id]).Where(location => location != null).ToList();
	}

	#region Mine

	/// <summary>
	/// Remaining amount is hours until stop times the hourly rate, and 0 once stopped. For example,
	/// 10 hours left at 30 per hour gives 300.
	/// </summary>
	public double GetMineRemainingResources(Location location)
	{
		var now = AppModel.ServerTime.UtcNow;

		var stopTime = GetMineStopTime(location);
		if (stopTime <= now)
			return 0;

		var hoursLeft = (stopTime - now).TotalHours;
		var resourcePerHour = GetMineResourcePerHour(location);
		return hoursLeft * resourcePerHour;
	}

	/// <summary>
	/// Same calculation, taken from a note's MineInfo instead of full game data.
	/// </summary>
	public double GetMineRemainingResources(LocationNote location)
	{
		var now = AppModel.ServerTime.UtcNow;

		var stopTime = GetMineStopTime(location);
		if (stopTime <= now)
			return 0;

		var hoursLeft = (stopTime - now).TotalHours;
		var resourcePerHour = GetMineResourcePerHour(location);
		return hoursLeft * resourcePerHour;
	}


	/// <summary>
	/// When a collection limit is set, returns the collected amount as a percent of that limit;
	/// GetMineResourceCollected caps that amount at the limit. Otherwise it counts hours since the
	/// last collection, or since occupation start, with 24 hours as full. That branch has no cap:
	/// 36 hours gives 150. With no collection time, OccupationStartTime must have a value, since
	/// .Value is read.
	/// </summary>
	public double GetMineResourceBufferFilledPercent(Location location)
	{
		var gameData = location.GameData;

		if (Math.Abs(gameData.MineData.CollectedResourceLimit) > double.Epsilon)
			return GetMineResourceCollected(location) * 100 / gameData.MineData.CollectedResourceLimit;

		double filledHours;
		if (gameData.MineData.LastCollectionTime != null)
		{
			var dHours = AppModel.ServerTime.UtcNow - gameData.MineData.LastCollectionTime.Value;
			filledHours = dHours.TotalHours;
		}
		else
		{
			filledHours = (AppModel.ServerTime.UtcNow - gameData.OccupationStartTime.Value).TotalHours;
		}

		return filledHours * 100 / 24;
	}

	/// <summary>
	/// A null location gives 0. The result is hours since the last collection (counted up to stop
	/// time) times the hourly rate, clamped to between 0 and CollectedResourceLimit. For example, 5
	/// hours at 20 per hour is 100, and a limit of 80 gives 80.
	/// </summary>
	public double GetMineResourceCollected(Location location)
	{
		if (location == null)
			return 0;
		var gameData = location.GameData;

		var hoursDelta = GetMineHoursAfterLastCollection(location);
		var resourcePerHour = GetMineResourcePerHour(location);
		var currentResource = hoursDelta * resourcePerHour;

		if (currentResource > gameData.MineData.CollectedResourceLimit)
			currentResource = gameData.MineData.CollectedResourceLimit;
		else if (currentResource < 0)
			currentResource = 0;

		return currentResource;
	}

	public double GetMineResourcePerHour(Location location)
	{
		var gameData = location.GameData;

		// Spreads the total evenly over the lifetime. For example, 2400 over 10 days gives 10 per
		// hour. A zero lifetime yields infinity or NaN under double division.
		return gameData.MineData.ResourceTotal / gameData.MineData.TimeToLiveDays / 24;
	}

	public double GetMineResourcePerHour(LocationNote location)
	{
		return location.MineInfo.ResourceTotal / location.MineInfo.TimeToLiveDays / 24;
	}

	/// <summary>
	/// The end point is the earlier of now and stop time, so the hours stop growing once the mine
	/// has expired.
	/// </summary>
	public double GetMineHoursAfterLastCollection(Location location)
	{
		var currentTime = GetMineCurrentCollectionTime(location);
		var lastCollectionTime = GetMineLastCollectionTime(location);
		return (currentTime - lastCollectionTime).TotalHours;
	}

	/// <summary>
	/// Earlier of two times: when the buffer would be full after the last collection, and when the
	/// mine stops.
	/// </summary>
	public DateTime GetMineNextMaxCollectionTime(Location location)
	{
		var lastCollectionTime = GetMineLastCollectionTime(location);
		var t = lastCollectionTime + TimeSpan.FromHours(GetMineCollectionPeriodHours(location));
		var endMining = GetMineStopTime(location);
		return endMining < t ? endMining : t;
	}

	/// <summary>
	/// Artifact mines use a fixed 24 hours. Other mines use the hours needed to fill the limit: a
	/// limit of 240 at 10 per hour gives 24.
	/// </summary>
	public double GetMineCollectionPeriodHours(Location location)
	{
		var gameData = location.GameData;

		if (StaticData.Current.MineData.GetMineType(gameData.MineData.TypeId).Kind == MineKindId.Artifact)
			return 24;

		var resourcePerHour = GetMineResourcePerHour(location);
		return gameData.MineData.CollectedResourceLimit / resourcePerHour;
	}

	/// <summary>
	/// Earliest allowed next collection is the last collection plus the configured delay; it is not
	/// clamped to stop time.
	/// </summary>
	public DateTime GetMineNextCollectionTime(Location location)
	{
		var gameData = location.GameData;
		var lastCollectionTime = GetMineLastCollectionTime(location);
		var t = lastCollectionTime + TimeSpan.FromHours(gameData.MineData.CollectionTimeDelayHours);
		return t;
	}

	/// <summary>
	/// Falls back to occupation start, and then to default(DateTime) when neither is set, which
	/// makes the elapsed hours very large.
	/// </summary>
	public DateTime GetMineLastCollectionTime(Location location)
	{
		var gameData = location.GameData;
		var lastCollectionTime = gameData.MineData.LastCollectionTime ??
								 gameData.OccupationStartTime ?? default(DateTime);
		return lastCollectionTime;
	}

	public DateTime GetMineCurrentCollectionTime(Location location)
	{
		var now = AppModel.ServerTime.UtcNow;
		var t = GetMineStopTime(location);
		return t < now ? t : now;
	}

	/// <summary>
	/// Stop time is find time plus the lifetime; fractional days are kept by TimeSpan.FromDays.
	/// </summary>
	public DateTime GetMineStopTime(Location location)
	{
		var time = location.GameData.MineData.TimeFound;
		var timeToLive = TimeSpan.FromDays(location.GameData.MineData.TimeToLiveDays);
		var stopTime = time + timeToLive;
		return stopTime;
	}


	public DateTime GetMineStopTime(LocationNote location)
	{
		var time = location.MineInfo.TimeFound;
		var timeToLive = TimeSpan.FromDays(location.MineInfo.TimeToLiveDays);
		var stopTime = time + timeToLive;
		return stopTime;
	}

	/// <summary>
	/// Null only for a null location. The span turns negative once the mine has stopped.
	/// </summary>
	public TimeSpan? GetLeftMineStopTime(Location location)
	{
		if (location == null)
			return null;
		var r = GetMineStopTime(location) - AppModel.ServerTime.UtcNow;
		return r;
	}

	/// <summary>
	/// Negative once the full-buffer time, or the stop time if earlier, has passed.
	/// </summary>
	public TimeSpan? GetMineLeftMaxCollectionTime(Location location)
	{
		if (location == null)
			return null;
		var r = GetMineNextMaxCollectionTime(location) - AppModel.ServerTime.UtcNow;
		return r;
	}

	/// <summary>
	/// Negative once the collection delay has elapsed.
	/// </summary>
	public TimeSpan? GetMineLeftNextCollectionTime(Location location)
	{
		if (location == null)
			return null;
		var r = GetMineNextCollectionTime(location) - AppModel.ServerTime.UtcNow;
		return r;
	}

	/// <summary>
	/// Uses a 12-hour threshold, measured only up to the mine's stop time.
	/// </summary>
	public bool CheckLastMaxCollectionTime(Location location)
	{
		return GetMineHoursAfterLastCollection(location) >= 12;
	}

	#endregion


	/// <summary>
	/// A rate of 1 or more returns the whole amount. Below that the amount is scaled: 1000 at rate
	/// 0.25 gives 250.
	/// </summary>
	public double GetAntigenTransferPenalty(double antigen, double distance, int sourceLevel, int destLevel)
	{
		var a = GetAntigenTransferPenaltyRate(distance, sourceLevel, destLevel);
		return a >= 1 ? antigen : antigen * a;
	}

	/// <summary>
	/// Distance is bucketed by the step size: with a step of 100, a distance of 250 gives index 2.
	/// Past the end of the table the rate is 1. A per-level penalty is added only when the
	/// destination tower is higher, so the sum can exceed 1, which the caller treats as full.
	/// </summary>
	public double GetAntigenTransferPenaltyRate(double distance, int sourceLevel, int destLevel)
	{
		var t = StaticData.Current.TowerData;
		var i = (int)(distance / t.AntigenTransferDistanceStep);
		if (i >= t.AntigenTransferPenaltyForDistanceSteps.Length)
			return 1;
		var distancePenalty = t.AntigenTransferPenaltyForDistanceSteps[i];
		var levelDelta = destLevel > sourceLevel ? (destLevel - sourceLevel) * t.AntigenTransferPenaltyPerTowerLevel : 0;
		var p = distancePenalty + levelDelta;
		return p;
	}

	#region Dynamic mines

	/// <summary>
	/// An unknown id gives false.
	/// </summary>
	public bool CheckDynamicMine(long locationId)
	{
		var location = this[locationId];
		if (location == null || !CheckDynamicMine(location))
			return false;
		return true;
	}

	/// <summary>
	/// Finalized locations, and locations without mine or dynamic mine data, are not treated as
	/// dynamic mines.
	/// </summary>
	public bool CheckDynamicMine(Location location)
	{
		if (location.GameData.Finalized)
			return false;
		if (location.GameData.MineData == null || location.GameData.MineData.DynamicMineData == null)
			return false;
		return true;
	}

	/// <summary>
	/// Notes rely on MineInfo.IsDynamic instead of a dynamic data section.
	/// </summary>
	public bool CheckDynamicMine(LocationNote location)
	{
		if (location.Finalized)
			return false;
		if (location.MineInfo == null ||!location.MineInfo.IsDynamic)
			return false;
		return true;
	}

	public double GetDynamicMineSpped(Location location)
	{
		if (!CheckDynamicMine(location))
			return 0;

		return location.GameData.MineData.DynamicMineData.MiningSpeed;
	}

	public double GetDynamicMineMaxCollectedCapacity(Location location)
	{
		return GetDynamicMineMaxCollectedCapacity(location, GetOccupiedDynamicMineUnit(location));
	}

	/// <summary>
	/// Returns the occupant troops' capacity for the mine's resource type (money when unset),
	/// capped at what is left in the mine. The result is 0 without a unit or without troops.
	/// </summary>
	public double GetDynamicMineMaxCollectedCapacity(Location location, Unit occupantUnit)
	{
		if (occupantUnit == null)
			return 0;

		var resourceAmount = location.GameData.MineData.DynamicMineData.Resources;
		var bonusByTroopsType = location.GameData.MineData.DynamicMineData.CapacityBonusByTroopsTypeId;
		var coeffs = AppModel.Settings.Features.DynamicMines.GetDynamicMinesResourcesCoeffs();

		if (occupantUnit.TroopsPayload == null || occupantUnit.TroopsPayload.Troops == null)
			return 0;

		var troops = occupantUnit.TroopsPayload.Troops;

		var capacityAndResootceTypeId = troops.GetTroopsCapacity(
			bonusByTroopsType, location.GameData.MineData.ResourceTypeId ?? ResourceTypeId.Money, coeffs);
		return Math.Min(capacityAndResootceTypeId, resourceAmount);
	}

	public double GetDynamicMineCollectedResources(Location location)
	{
		if (!CheckDynamicMine(location))
			return 0;

		var occupantUnit = GetOccupiedDynamicMineUnit(location);
		if (occupantUnit == null)
			return 0;

		var speed = GetDynamicMineSpped(location);
		// Non-dynamic and unoccupied mines have already returned 0 above; a zero speed throws
		// ClientLogicException.
		if (speed == 0)
			throw new ClientLogicException("Mining speed is 0");

		// Time comes from the user's NormalizationTime, not from ServerTime.UtcNow.
		var serverNowTime = GameData.NormalizationTime;
		var miningDelay = AppModel.Settings.Features.DynamicMines.GetMiningDelayHours();
		var occupationTime = location.GameData.OccupationStartTime ?? default(DateTime);

		// Nothing is mined until the configured delay has passed since occupation; exactly at the
		// delay the result is still 0.
		if (serverNowTime - occupationTime <= TimeSpan.FromHours(miningDelay))
			return 0;

		var maxCollectedCapacity = GetDynamicMineMaxCollectedCapacity(location, occupantUnit);
		// Example: delay 1 hour, occupied 3.5 hours ago, speed 100 gives 250. With a capacity of
		// 200 the minimum is 200, then floored.
		var passedHours = (serverNowTime - occupationTime - TimeSpan.FromHours(miningDelay)).TotalHours;

		return Math.Floor(Math.Min(maxCollectedCapacity, passedHours * speed));
	}

	/// <summary>
	/// Unlike FindInSectorUnit, this searches the current user's unit list. It looks for a unit in
	/// the target sector owned by the occupant and targeting this location.
	/// </summary>
	public Unit GetOccupiedDynamicMineUnit(Location location)
	{
		if (!CheckDynamicMine(location) || !location.GameData.OccupantUserId.HasValue)
			return null;

		var occupantUserId = location.GameData.OccupantUserId.Value;

		var occupantUnit = GameData.WorldData.Units.FirstOrDefault(u =>
			u.StateInTargetSector != null && u.OwnerUserId == occupantUserId && u.TargetLocationId == location.Id);

		return occupantUnit;
	}

	/// <summary>
	/// Predicts when the occupant finishes loading. It reports the amount loaded and whether that
	/// amount empties the mine.
	/// </summary>
	public DateTime? GetDynamicMineCollectionStopTime(Location location, out Resources collectedResources, out bool exhausted)
	{
		if (!CheckDynamicMine(location))
		{
			collectedResources = null;
			exhausted = false;
			return null;
		}

		var mineData = location.GameData.MineData;
		var occupantUnit = GetOccupiedDynamicMineUnit(location);
		if (occupantUnit == null || occupantUnit.TroopsPayload == null || occupantUnit.TroopsPayload.Troops == null)
		{
			collectedResources = null;
			// Without an occupant or troops, exhausted only reports whether the mine is already
			// empty.
			exhausted = location.GameData.MineData.DynamicMineData.Resources == 0;
			return null;
		}

		var troops = occupantUnit.TroopsPayload.Troops;

		double resources = mineData.DynamicMineData.Resources;
		var speed = location.GameData.MineData.DynamicMineData.MiningSpeed;
		if (speed == 0)
			throw new ClientLogicException("Mining speed is zero");

		var troopsBonus = location.GameData.MineData.DynamicMineData.CapacityBonusByTroopsTypeId;
		var currentCapacity = Math.Floor(Math.Min(
			troops.GetTroopsCapacity(troopsBonus, mineData.ResourceTypeId ?? ResourceTypeId.Money, AppModel.Settings.Features.DynamicMines.GetDynamicMinesResourcesCoeffs()), resources
		));

		collectedResources = Resources.FromType(mineData.ResourceTypeId ?? ResourceTypeId.Money, currentCapacity);

		// Exhausted when the floored capacity equals everything left in the mine.
		exhausted = resources == currentCapacity;

		// Zero capacity returns the occupation start, which may be null.
		if (currentCapacity == 0)
			return location.GameData.OccupationStartTime;

		var miningTime = currentCapacity / speed;
		var miningDelay = AppModel.Settings.Features.DynamicMines.GetMiningDelayHours();
		var occupationTime = location.GameData.OccupationStartTime ?? default(DateTime);

		// Example: capacity 300, speed 100 and delay 1 give occupation time plus 4 hours.
		return occupationTime.AddHours(miningTime + miningDelay);
	}

	#endregion
  }

}
