/*
 * Keeps the client's cache of full location data and radar results, and computes mine timing and
 * resource figures from it. The read-only base holds the cached list, radar state and two change
 * events. It offers lookups by id and calculations for classic mines (rates from total resource
 * over lifetime, buffer limits, collection times) and dynamic mines (occupying troops' capacity,
 * mining speed and a start delay). Most calculations read the current server time, but
 * GetMinedResources and GetDynamicMineCollectedResources use normalization times. The writable
 * subclass merges fetched locations and radar map output into the cache and queues the events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Events;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Locations.Mines;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.SectorScene;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Users.Notes;
using MapOutput = Assets.Model.Base.Gameplay.Map.MapOutput;

namespace Assets.Model.Gameplay.Locations
{
    public abstract class LocationWrapperReadOnly
    {
        public static readonly TimeSpan UpdateTimeOut = TimeSpan.FromMinutes(15);

        /// <summary>
        /// The radar state below is refreshed only by UpdateRadarLocations, and only when the
        /// output did not come from cache.
        /// </summary>
        public List<Location> CachedLocations { get; private set; }
        public int CachedRadarLevel { get; protected set; }
        public List<long> CachedRadarLocationsIds { get; protected set; }
        public DateTime RadarLocationsLastUpdate { get; protected set; }

        /// <summary>
        /// Queued by LocationWrapper after radar data or cached locations change.
        /// </summary>
        public UserEvent RadarLocationLoaded = new UserEvent("LocationWrapper.RadarLocationLoaded");
        public UserEvent LocationsChanged = new UserEvent("LocationWrapper.LocationsChanged");

        protected UserAccount AccountData;
        protected UserGameData GameData;
        protected SectorWrapper Sector;

        protected LocationWrapperReadOnly(User user, SectorWrapper sector)
        {
            CachedLocations = new List<Location>();
            CachedRadarLevel = 0;
            GameData = user.GameData.MustBeUpdatable();
            AccountData = user.GameData.Account.MustBeUpdatable();
            Sector = sector;
        }

        /// <summary>
        /// Returns null if the id is not cached. The FindInSectorUnit overload that takes an id
        /// then returns no unit.
        /// </summary>
        public Location this[long locationId] {
            // Linear search; the first cached location with the id wins.
            get { return CachedLocations.FirstOrDefault(l => l.Id == locationId); }
        }

        public Gameplay.Units.Unit FindInSectorUnit(long locationId, long ownerId, long targetId)
        {
            var location = this[locationId];
            return location == null ? null : FindInSectorUnit(location, ownerId, targetId);
        }

        public Gameplay.Units.Unit FindInSectorUnit(Location location, long ownerId, long targetId)
        {
            // Finds a unit that is present in the target sector, belongs to ownerId and aims at
            // targetId as a user-or-location target. It searches the location's own world data,
            // which must be set, and returns null when no unit matches.
            var result = location.GameData.WorldData.Units.Find(u => u.StateInTargetSector != null &&
                                             u.OwnerUserId == ownerId &&
                                             u.TargetUserId == targetId &&
                                             u.TargetTypeId == Units.MapObjectTypeId.UserOrLocation);
            return result;
        }

        #region resources
        /// <summary>
        /// Computes what a classic mine has produced since the last collection, or since occupation
        /// when there has been none. The amount is measured up to the location's normalization time
        /// and reduced by the hours after the mine's lifetime ended.
        /// </summary>
        public Common.Resources GetMinedResources(Location location)
        {
            var mineType = StaticData.Current.MineData.GetMineType(location.GameData.MineData.TypeId);
            // Only mine types with a resource type produce resources; any other type throws
            // ArgumentException.
            if (mineType.ResourceType != null)
            {
                var lastCollectionTime = location.GameData.MineData.LastCollectionTime != null
                   ? location.GameData.MineData.LastCollectionTime.Value
                   : location.GameData.OccupationStartTime.Value;

                // Example: ResourceTotal 240 over 10 days gives 1 per hour. With the mine found 11
                // days and collected 30 hours before normalization, minedTimeHours 264 exceeds the
                // 240-hour lifetime by 24 stopped hours, so the amount is (30 - 24) × 1 = 6.
                var collectionTimeHours = (location.GameData.NormalizationTime - lastCollectionTime).TotalHours;

                var minedTimeHours = (location.GameData.NormalizationTime - location.GameData.MineData.TimeFound).TotalHours;
                var stoppedHours = minedTimeHours - location.GameData.MineData.TimeToLiveDays*24.0;
                if (stoppedHours < 0)
                    stoppedHours = 0;

                var totalPerHour = location.GameData.MineData.ResourceTotal/location.GameData.MineData.TimeToLiveDays/24.0;

                var amount = (collectionTimeHours - stoppedHours)*totalPerHour;

                // Clamps to the range from 0 to CollectedResourceLimit. A negative value arises
                // when the last collection came after the stop time.
                if (amount > location.GameData.MineData.CollectedResourceLimit)
                    amount = location.GameData.MineData.CollectedResourceLimit;
                else if (amount < 0)
                    amount = 0;

                return Common.Resources.FromType(mineType.ResourceType.Value, amount);
            }
            else
                throw new ArgumentException("not mine");
        }
        #endregion resources

        public int GetTowerUpdateLimit()
        {
            // Level 50 itself falls under the above-50 limit.
            return AccountData.Level < 50
                ? StaticData.Current.AllianceData.MaximumTowerUpdatesBelow50Level
                : StaticData.Current.AllianceData.MaximumTowerUpdatesAbove50Level;
        }

        #region Mine Properties
        /// <summary>
        /// Remaining resources are the hours left until the stop time times the hourly rate, and 0
        /// once the stop time is reached. The LocationNote overload below does the same from the
        /// note's mine info.
        /// </summary>
        public double GetMineRemainingResources(Location location)
        {
            var now = AppModel.ServerTime.UtcNow;
            var stopTime = GetMineStopTime(location);
            if (stopTime <= now)
                return 0;

            var hoursLeft = (stopTime - now).TotalHours;
            var perHour = GetMineResourcePerHour(location);
            return hoursLeft*perHour;
        }

        public double GetMineRemainingResources(Notes.LocationNote location)
        {
            var now = AppModel.ServerTime.UtcNow;
            var stopTime = GetMineStopTime(location);
            if (stopTime <= now)
                return 0;

            var hoursLeft = (stopTime - now).TotalHours;
            var perHour = GetMineResourcePerHour(location);
            return hoursLeft * perHour;
        }

        public double GetMineResourceBufferFilledPercent(Location location)
        {
            var info = location.GameData;
            // With a nonzero buffer limit, the fill is collected over limit as a percentage: 30 of
            // a 120 limit gives 25. With a zero limit it falls back to hours since the last
            // collection or occupation over 24, so 6 hours gives 25 and the result is not capped
            // at 100.
            if (Math.Abs(info.MineData.CollectedResourceLimit) > double.Epsilon)
                return GetMineResourceCollected(location)*100.0/info.MineData.CollectedResourceLimit;

            return info.MineData.LastCollectionTime != null
                ? (AppModel.ServerTime.UtcNow - info.MineData.LastCollectionTime.Value).TotalHours*100.0/24.0
                : (AppModel.ServerTime.UtcNow - info.OccupationStartTime.Value).TotalHours*100.0/24.0;
        }

        /// <summary>
        /// Hours since the last collection, with the end capped at the stop time, times the hourly
        /// rate, then clamped to the range from 0 to CollectedResourceLimit.
        /// </summary>
        public double GetMineResourceCollected(Location location)
        {
            var info = location.GameData;
            var hoursFromLastCollection = GetMineHoursAfterLastCollection(location);

            var resourcesPerHour = GetMineResourcePerHour(location);
            var resources = hoursFromLastCollection*resourcesPerHour;
            if (resources > info.MineData.CollectedResourceLimit)
                resources = info.MineData.CollectedResourceLimit;
            else if (resources < 0)
                resources = 0;
            return resources;
        }

        public double GetMineResourcePerHour(Location location)
        {
            var info = location.GameData;
            // Spreads the total evenly over the lifetime: 480 over 5 days is 480 / 5 / 24 = 4 per
            // hour.
            return info.MineData.ResourceTotal/info.MineData.TimeToLiveDays/24.0;
        }

        public double GetMineResourcePerHour(Notes.LocationNote location)
        {
            return location.MineInfo.ResourceTotal/location.MineInfo.TimeToLiveDays/24.0;
        }

        /// <summary>
        /// The end point is capped at the stop time, so the hours stop growing once the mine's
        /// lifetime is over. The start point is the last collection, or the occupation start.
        /// </summary>
        public double GetMineHoursAfterLastCollection(Location location)
        {
            var currentTime = GetMineCurrentCollectionTime(location);
            var lastCollectionTime = GetMineLastCollectionTime(location);
            var elapsedHours = (currentTime - lastCollectionTime).TotalHours;

            return elapsedHours;
        }

        /// <summary>
        /// The earlier of two times: when the buffer would be full (last collection plus the
        /// collection period) and when the mine stops.
        /// </summary>
        public DateTime GetMineNextMaxCollectionTime(Location location)
        {
            var lastCollectionTime = GetMineLastCollectionTime(location);
            var collectionTime = lastCollectionTime + TimeSpan.FromHours(GetMineCollectionPeriodHours(location));
            var stopTime = GetMineStopTime(location);
            return stopTime < collectionTime ? stopTime : collectionTime;
        }

        public double GetMineCollectionPeriodHours(Location location)
        {
            var info = location.GameData;

            var mineType = StaticData.Current.MineData.GetMineType(info.MineData.TypeId);
            // Artifact mines use a fixed 24-hour period. Other mines take as long as the buffer
            // needs to fill at the hourly rate; for example, a 120 limit at 4 per hour is 30
            // hours.
            if (mineType.Kind == MineKindId.Artifact)
                return 24;

            var resourcePerHour = GetMineResourcePerHour(location);
            return info.MineData.CollectedResourceLimit/resourcePerHour; //h
        }

        public DateTime GetMineNextCollectionTime(Location location)
        {
            var info = location.GameData;
            var lastCollectionTime = GetMineLastCollectionTime(location);
            // The earliest next collection is the last collection plus the mine's fixed delay in
            // hours, regardless of the buffer.
            var nextCollectionTime = lastCollectionTime + TimeSpan.FromHours(info.MineData.CollectionTimeDelayHours);
            return nextCollectionTime;
        }

        public DateTime GetMineLastCollectionTime(Location location)
        {
            var info = location.GameData;
            // Falls back to the occupation start for a mine never collected; in that case
            // OccupationStartTime must have a value or .Value throws.
            var lastCollectionTime = info.MineData.LastCollectionTime != null
                                      ? info.MineData.LastCollectionTime.Value
                                      : info.OccupationStartTime.Value;
            return lastCollectionTime;
        }

        public DateTime GetMineCurrentCollectionTime(Location location)
        {
            var now = AppModel.ServerTime.UtcNow;
            var stopTime = GetMineStopTime(location);

            // The current server time, but never later than the stop time.
            var currentTime = stopTime < now ? stopTime : now;
            return currentTime;
        }

        public DateTime GetMineCurrentCollectionTime(Notes.LocationNote location)
        {
            var now = AppModel.ServerTime.UtcNow;
            var stopTime = GetMineStopTime(location);

            var currentTime = stopTime < now ? stopTime : now;
            return currentTime;
        }

        public DateTime GetMineStopTime(Location location)
        {
            var info = location.GameData;
            // The stop time is the found time plus the lifetime in days.
            var stopTime = info.MineData.TimeFound + TimeSpan.FromDays(info.MineData.TimeToLiveDays);
            return stopTime;
        }

        public DateTime GetMineStopTime(Notes.LocationNote location)
        {
            var stopTime = location.MineInfo.TimeFound + TimeSpan.FromDays(location.MineInfo.TimeToLiveDays);
            return stopTime;
        }

        public int GetArtifactIssueProbabilityPercents(Location location)
        {
            var info = location.GameData;

            var type = StaticData.Current.MineData.GetMineType(info.MineData.TypeId);
            if (type.Kind != MineKindId.Artifact)
                return 0;

            var lastCollectionTime = GetMineLastCollectionTime(location);
            var now = AppModel.ServerTime.UtcNow;
            var hoursElapsed = (now - lastCollectionTime).TotalHours;
            // Rises linearly from 0 at the last collection to 100 after 24 hours and stays there;
            // for example, 6 hours gives 25. Non-artifact mines return 0 above.
            var probabilityPercents =
                (int)(Math.Min(1, hoursElapsed * 1.0 / 24.0) * 100);

            return probabilityPercents;
        }

        public TimeSpan? GetLeftMineStopTime(Location location)
        {
            // These time-left helpers subtract the current server time from a target time, so they
            // turn negative once the target has passed.
            return GetMineStopTime(location) - AppModel.ServerTime.UtcNow;
        }

        public TimeSpan? GetMineLeftMaxCollectionTime(Location location)
        {
            return GetMineNextMaxCollectionTime(location) - AppModel.ServerTime.UtcNow;
        }

        public TimeSpan? GetMineLeftNextCollectionTime(Location location)
        {
            // Only this helper accepts a null location, and it returns null for it.
            if (location == null)
                return null;
            return GetMineNextCollectionTime(location) - AppModel.ServerTime.UtcNow;
        }

        public bool CheckLastMaxCollectionTime(Location location)
        {
            var result = GetMineHoursAfterLastCollection(location);
            // True once at least 12 hours have built up since the last collection, counting only
            // up to the stop time.
            return result >= 12;
        }
        #endregion

        public double GetAntigenTransferPenalty(double antigen, double distance,int sourceLevel,int destLevel)
        {
            var rate = GetAntigenTransferPenaltyRate(distance,sourceLevel,destLevel);
            // A rate of 1 or more returns the whole amount as the penalty; below that the penalty
            // is amount × rate, so 1000 at rate 0.15 gives 150.
            return rate >= 1 ? antigen : antigen * rate;
        }

        public double GetAntigenTransferPenaltyRate(double distance, int sourceLevel, int destLevel)
        {
            var towerData = StaticData.Current.TowerData;
            // Distance is cut into whole steps to index the penalty table, and an index past the
            // table's end means the full rate 1.0.
            var distanceSteps = (int)(distance / towerData.AntigenTransferDistanceStep);
            if (distanceSteps >= towerData.AntigenTransferPenaltyForDistanceSteps.Length) // > vs >=, array indices start from 0
                return 1.0d;

            // Example: distance 250 with a step of 100 selects entry 2. A destination two levels
            // above the source adds twice the per-level penalty, while a same or lower level adds
            // nothing.
            var baseDistancePenalty = towerData.AntigenTransferPenaltyForDistanceSteps[distanceSteps];
            var levelDifference = destLevel <= sourceLevel
                ? 0
                : (destLevel - sourceLevel)*towerData.AntigenTransferPenaltyPerTowerLevel;
            var penalty = baseDistancePenalty + levelDifference;
            return penalty;
        }

        #region Dynamic mines

        public bool CheckDynamicMine(long locationId)
        {
            var location = this[locationId];
            // An id that is not cached counts as not a dynamic mine.
            if (location == null || !CheckDynamicMine(location))
                return false;
            return true;
        }

        public bool CheckDynamicMine(Location location)
        {
            // A location counts as an active dynamic mine only while it is not finalized and has
            // dynamic mine data.
            if (location.GameData.Finalized)
                return false;
            if (location.GameData.MineData == null || location.GameData.MineData.DynamicMineData == null)
                return false;
            return true;
        }

        public bool CheckDynamicMine(LocationNote location)
        {
            if (location.Finalized)
                return false;
            // The note version relies on the note's IsDynamic flag instead of a dynamic data
            // block.
            if (location.MineInfo == null ||!location.MineInfo.IsDynamic)
                return false;
            return true;
        }

        public double GetDynamicMineSpped(Location location)
        {
            // Non-dynamic or finalized locations report speed 0.
            if (!CheckDynamicMine(location))
                return 0;

            return location.GameData.MineData.DynamicMineData.MiningSpeed;
        }

        public double GetDynamicMineMaxCollectedCapacity(Location location)
        {
            return GetDynamicMineMaxCollectedCapacity(location, GetOccupiedDynamicMineUnit(location));
        }

        /// <summary>
        /// Capacity is what GetTroopsCapacity reports for the occupying troops, using the mine's
        /// per-troop-type bonus, its resource type (money when none is set) and the feature
        /// coefficients. It is capped by what the mine still holds, and is 0 without a unit or
        /// troops.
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

        /// <summary>
        /// The collected amount grows at the mining speed from the occupation start plus the mining
        /// delay. It is capped by the occupant's capacity and floored. Example: speed 10, delay 1
        /// hour, occupied 4 hours ago and capacity 25 gives min(25, 3 × 10) = 25.
        /// </summary>
        public double GetDynamicMineCollectedResources(Location location)
        {
            if (!CheckDynamicMine(location))
                return 0;

            var occupantUnit = GetOccupiedDynamicMineUnit(location);
            if (occupantUnit == null)
                return 0;

            var speed = GetDynamicMineSpped(location);
            // A dynamic mine with zero speed is raised as a logic error instead of returning 0.
            if (speed == 0)
                throw new ClientLogicException("Mining speed is 0");

            // Uses the user's normalization time as "now", not the live server clock.
            var serverNowTime = GameData.NormalizationTime;
            var miningDelay = AppModel.Settings.Features.DynamicMines.GetMiningDelayHours();
            var occupationTime = location.GameData.OccupationStartTime ?? default(DateTime);

            // Nothing is collected until the delay has fully passed; exactly at the delay the
            // result is still 0.
            if (serverNowTime - occupationTime <= TimeSpan.FromHours(miningDelay))
                return 0;

            var maxCollectedCapacity = GetDynamicMineMaxCollectedCapacity(location, occupantUnit);
            var passedHours = (serverNowTime - occupationTime - TimeSpan.FromHours(miningDelay)).TotalHours;

            return Math.Floor(Math.Min(maxCollectedCapacity, passedHours * speed));
        }

        public Unit GetOccupiedDynamicMineUnit(Location location)
        {
            if (!CheckDynamicMine(location) || !location.GameData.OccupantUserId.HasValue)
                return null;

            var occupantUserId = location.GameData.OccupantUserId.Value;

            // Searches the current user's world data, not the location's, for a unit in the target
            // sector owned by the occupant and aimed at this location.
            var occupantUnit = GameData.WorldData.Units.FirstOrDefault(u =>
                u.StateInTargetSector != null && u.OwnerUserId == occupantUserId && u.TargetLocationId == location.Id);

            return occupantUnit;
        }

        /// <summary>
        /// Predicts when the occupant will have filled its capacity. The capacity, capped by the
        /// mine's remaining resources and floored, is divided by speed, and the delay is added; the
        /// result is counted from the occupation start. Example: capacity 50, speed 10 and delay 1
        /// give occupation start plus 6 hours. The out parameters give the capacity as resources
        /// and whether taking it empties the mine.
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
                // Without an occupant nothing is collected, and exhausted only reflects whether
                // the mine is already empty.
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

            // Exhausted when the floored capacity equals everything left, meaning the occupant
            // takes the whole remainder.
            exhausted = resources == currentCapacity;

            // With zero capacity there is nothing to mine, so the occupation start is returned
            // without adding the delay.
            if (currentCapacity == 0)
                return location.GameData.OccupationStartTime;

            var miningTime = currentCapacity / speed;
            var miningDelay = AppModel.Settings.Features.DynamicMines.GetMiningDelayHours();
            var occupationTime = location.GameData.OccupationStartTime ?? default(DateTime);

            return occupationTime.AddHours(miningTime + miningDelay);
        }

        #endregion
    }

    public class LocationWrapper : LocationWrapperReadOnly
    {
        public LocationWrapper(User user, SectorWrapper sector) : base(user, sector)
        {
        }

        public void UpdateLocations(List<Location> locations)
        {
            foreach (var location in locations)
            {
                // Merges by id. Unseen locations are appended, and known ones get their game data
                // replaced in place, so references already handed out stay current.
                // LocationsChanged is queued once per call, even for an empty list.
                var index = CachedLocations.FindIndex(l => l.Id == location.Id);
                if (index == -1)
                    CachedLocations.Add(location);
                else
                    CachedLocations[index].Update(UserEditContext.Current, location);
            }

            LocationsChanged.Enqueue();
        }

        public void UpdateRadarLocations(int radarLevel, MapOutput mapOutput, bool fromCache = false)
        {
            // Notes are merged on every call. Radar level, id list and timestamp change only for
            // fresh server output, so replaying cached output keeps the last update time.
            AppModel.LocationNotes.Update(mapOutput.LocationNotes);
            AppModel.UserNotes.Update(mapOutput.UserNotes);

            if (!fromCache)
            {
                CachedRadarLevel = radarLevel;
                CachedRadarLocationsIds = mapOutput.LocationNotes.Select(l => l.Id).ToList();
                RadarLocationsLastUpdate = AppModel.ServerTime.UtcNow;
            }

            RadarLocationLoaded.Enqueue();
        }

	public List<Location> GetByIds(ICollection<long> ids)
	{
		if (ids == null || ids.Count == 0)
			return new List<Location>();
		// Keeps the order of the given ids, drops ids that are not cached, and repeats a location
		// when its id appears more than once.
		return ids.Select(id => this[id]).Where(location => location != null).ToList();
	}
    }
}
