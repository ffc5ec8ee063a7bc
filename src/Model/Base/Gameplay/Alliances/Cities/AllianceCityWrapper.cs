/*
 * Keeps the client's copy of the alliance city up to date and applies server events to it.
 * LoadCity asks the server for the city by the location's segment and revision, then merges the
 * reply into AllianceCity inside one edit context. The _cmd field allows only one such request in
 * flight at a time. RefreshCity calls LoadCity at most once per 30 s window, and only when the
 * alliance has a city id but no city is loaded. The event methods write through the `new` property
 * setters, which do nothing without a city, and queue OnChanged once their data is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Alliances.Cities.Commands;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Network.GameServer;
using Assets.Model.Gameplay.Users;

using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Static;
namespace Assets.Model.Base.Gameplay.Alliances.Cities
{
    /// <summary>
    /// Editable form of AllianceCityWrapperReadonly. Getters come from the base, while the `new`
    /// setters and event methods write into the city's location data (AllianceCity.GameData) or the
    /// alliance record (Alliance.AllianceCityData).
    /// </summary>
    public class AllianceCityWrapper : AllianceCityWrapperReadonly
    {
	    #region Commands
        /// <summary>
        /// Holds the GetAllianceCityCmd in flight, or null. LoadCity sends nothing while it is set,
        /// and the command's IfFinished callback clears it so a later load can go out.
        /// </summary>
        private volatile IGameCmd _cmd;

	    #endregion

        public AllianceCityWrapper(User user, UserWrapper userWrapper) : base(user, userWrapper)
        {
            
        }

		#region Load city

	    /// <summary>
	    /// Requests the city from the server and merges the reply. It needs an alliance, a city Id
	    /// and a location note for that Id, since the note supplies SegmentId; if any of them is
	    /// missing, the call ends without a request.
	    /// </summary>
	    public void LoadCity()
	    {
		    if (!HasAlliance)
			    return;

		    long? revisionId;
		    long? cityId = Id;
		    if (cityId == null)
			    return;

            if (_cmd != null)
            {
                return;
            }

            LocationNote cityLocationNote;

	        // The locally held revision goes with the request. It is 0 when no city data is
	        // loaded, for example after RemoveCity.
	        if (AllianceCity != null && AllianceCity.GameData != null)
	        {
		        revisionId = AllianceCity.GameData.Revision;
	        }
	        else
	        {
		        revisionId = 0;
	        }

	        cityLocationNote = AppModel.LocationNotes[this.Id.Value];

	        if (cityLocationNote == null)
	        {
		        return;
	        }

            var getAllianceCityCmd = new GetAllianceCityCmd(UserAllianceData.AllianceId.Value,
                                                            cityLocationNote.SegmentId, revisionId.Value);

            _cmd = getAllianceCityCmd
                .IfOk(cmd =>
                {
                    var getAllianceCityCmdLocal = (GetAllianceCityCmd) cmd;
                    var cityDto = getAllianceCityCmdLocal.Response.Dto;

                    // A reply without a Dto leaves the local city as it was and queues no
                    // OnChanged.
                    if (cityDto == null)
                    {
                        return;
                    }

                    // All updates share one edit context. City data is merged first, then
                    // Technology is initialised from the Dto. Troop stats come after, because they
                    // read the updated AllianceCity. Buyables follow, and OnChanged is queued last
                    // so listeners see the finished state.
                    using (var ctx = AppModel.EditUser())
                    {
                        // update data
                        UpdatableUtils.Update(ctx, ref AllianceCity, cityDto);
                        Technology.InitImpl(cityDto);

                        // Update troops stats
                        CalculateTowerTroopsStats();

                        // Update buyables
                        ctx.Buying.UpdateCityBuyables();

                        OnChanged.Enqueue();
                    }
                })
                .IfFinished(_ => _cmd = null);
            // Execute runs only after _cmd holds the chained command, so the busy check above is
            // already in place when the request goes out.
            getAllianceCityCmd.Execute();
	    }

		#endregion

       /// <summary>
       /// Loads the city only if four conditions hold: the alliance has a city id, the member's
       /// RankId is below AllianceMemberRankId.LeaderReserveKernel, no city is loaded yet, and 30 s
       /// have passed since the last load attempt.
       /// </summary>
       public void RefreshCity()
        {
            if (CheckCityUpdateTimeout())
	        {
		        return;
	        }

            if (!HasAlliance)
            {
                return;
            }

	        if (Alliance.AllianceCityData == null)
	        {
		        return;
	        }

            bool hasAllianceCityId = Alliance.AllianceCityData.AllianceCityId != null;
            bool isAllowedUserRank = UserAllianceData.RankId != null && (UserAllianceData.RankId.Value < AllianceMemberRankId.LeaderReserveKernel);

            if (hasAllianceCityId && isAllowedUserRank && !HasAllianceCity)
            {
                LoadCity();
	            // The timestamp is set even when LoadCity returned early (no note, or a request
	            // already in flight), so the next attempt waits out the full 30 s either way.
	            _allianceCityRefreshTimeMs = Environment.TickCount;
            }
        }

	    /// <summary>
	    /// Reads the volatile field once into a local, so CheckTimeout works on a single value.
	    /// </summary>
	    private bool CheckCityUpdateTimeout()
	    {
			int savedTime = _allianceCityRefreshTimeMs;
		    return CheckTimeout(savedTime);
	    }

	    /// <summary>
	    /// Returns true while fewer than 30000 ms have passed since refreshTimeMs. For example, a
	    /// saved 100000 with TickCount at 120000 gives a gap of 20000 &lt; 30000, so true; at
	    /// 135000 the gap is 35000, so false. Int32.MinValue, or a TickCount below the saved value
	    /// after wrap-around, gives false, so the caller goes ahead.
	    /// </summary>
	    private bool CheckTimeout(int refreshTimeMs)
	    {
		    var delayMs = 30000;

		    if (refreshTimeMs != Int32.MinValue)
		    {
			    int curTimeMs = Environment.TickCount;

			    if (curTimeMs >= refreshTimeMs)
				    if ((curTimeMs - refreshTimeMs) < delayMs)
					    return true;
		    }

		    return false;
	    }

	    /// <summary>
	    /// Starts at Int32.MaxValue, which TickCount cannot exceed. The curTime &gt;= refreshTime
	    /// test therefore fails, and the first RefreshCity is not held back.
	    /// </summary>
	    private volatile int _allianceCityRefreshTimeMs = Int32.MaxValue;

        /// <summary>
        /// Exposes the base Technology as the editable AllianceCityTechnologyWrapper. The direct
        /// cast throws if the base holds any other type.
        /// </summary>
        public new AllianceCityTechnologyWrapper Technology
        {
            get { return (AllianceCityTechnologyWrapper)base.Technology; }
        }

        #region Properties

        /// <summary>
        /// Like the other setters here, this one does nothing when no city is loaded, so a value
        /// set before LoadCity completes is dropped.
        /// </summary>
        public new string Name
        {
            get { return base.Name; }
            set
            {
                if (HasAllianceCity)
                    AllianceCity.GameData.Name = value;
            }
        }

        public new int Level
        {
            get { return base.Level; }
            set
            {
                if (!HasAllianceCity)
                    return;

                AllianceCity.GameData.AllianceCityData.Level = value;
            }
        }

        public new int HighestLevel
        {
            get { return base.HighestLevel; }
            set
            {
                if (!HasAllianceCity)
                    return;

                AllianceCity.GameData.AllianceCityData.HighestLevel = value;
            }
        }

        public new long Revision
        {
            get { return base.Revision; }
            set
            {
                if (!HasAllianceCity)
                    return;

                AllianceCity.GameData.Revision = value;
            }
        }

        public new MapPos MapPos
        {
            get { return base.MapPos; }
            set
            {
                if (HasAllianceCity)
                    AllianceCity.GameData.MapPos = value;
            }
        }

        public new DateTime? LastDowngradeTime
        {
            get { return base.LastDowngradeTime; }
            set
            {
                if (HasAllianceCity)
                    AllianceCity.GameData.AllianceCityData.LastDowngradeTime = value;
            }
        }

        public new DateTime? UpgradeStartTime
        {
            get { return base.UpgradeStartTime; }
            set
            {
                if (HasAllianceCity)
                    AllianceCity.GameData.AllianceCityData.UpgradeStartTime = value;
            }
        }

        public new DateTime? UpgradeFinishTime
        {
            get { return base.UpgradeFinishTime; }
            set
            {
                if (HasAllianceCity)
                    AllianceCity.GameData.AllianceCityData.UpgradeFinishTime = value;
            }
        }

        public new DateTime? LastTeleportationTime
        {
            get { return base.LastTeleportationTime; }
            set
            {
                if (HasAllianceCity)
                    AllianceCity.GameData.AllianceCityData.LastTeleportationTime = value;
            }
        }

        /// <summary>
        /// This setter and EnemyDowngrades write to Alliance.AllianceCityData, the alliance's own
        /// record, and not to AllianceCity.GameData like the level and time setters.
        /// </summary>
        public new bool IsAllianceCityUpgrading
        {
            get { return base.IsAllianceCityUpgrading; }
            set
            {
                if (HasAllianceCity)
                    Alliance.AllianceCityData.AllianceCityUpgrading = value;
            }
        }

        public new Dictionary<int, int> EnemyDowngrades
        {
            get { return base.EnemyDowngrades; }
            set
            {
                if (!HasAllianceCity)
                    return;

                Alliance.AllianceCityData.EnemyDowngrades = value;
            }
        }

		#endregion

		#region Events

		/// <summary>
		/// Builds the new city locally from the event's id, name and position, without a server
		/// request. It starts at revision 0, with level and highest level at the static
		/// DefaultCityLevel, and with empty units, technology and upgrade resources. Only
		/// HasAlliance is checked, so any city held before is replaced.
		/// </summary>
		public void Created(long cityId, string name, MapPos pos)
        {
            if (!HasAlliance) return;

            long allianceId = UserAllianceData.AllianceId.Value;

            // Server time, not device time, stamps both NormalizationTime and TimeCreated.
            DateTime regTime = AppModel.ServerTime.UtcNow;

            // Generate new city
            Alliance.AllianceCityData = new AllianceCityData
            {
                AllianceCityId = cityId
            };

            AllianceCity = new Location
            {
                Id = cityId,
                GameData = new LocationGameData
                {
                    Revision = 0,
                    NormalizationTime = regTime,
                    WorldData = new Assets.Model.Gameplay.Locations.World.LocationWorldData
                    {
                        Units = new List<Assets.Model.Gameplay.Units.Unit>()
                    },
                    MapPos = pos,
                    OccupantAllianceId = allianceId,
                    Name = name,
                    AllianceCityData = new LocationCityData
                    {
                        AllianceId = allianceId,
                        TimeCreated = regTime,
                        HighestLevel = StaticData.Current.AllianceCityData.DefaultCityLevel,
                        Level = StaticData.Current.AllianceCityData.DefaultCityLevel,
                        TechnologyData = new CityTechnologyData(),
                        UpgradeResources = new Dictionary<int, AllianceResources>()
                    }
                }
            };

            // Load notes
            LoadNotes(() =>
            {
                // Queued from LoadNotes' callback, so it comes only after any missing notes have
                // been fetched.
                OnChanged.Enqueue();
            });
        }

        /// <summary>
        /// Updates the time and position, then moves the city's location note so map notes match
        /// the new position.
        /// </summary>
        public void Teleported(MapPos pos, DateTime time)
        {
            if (!HasAllianceCity)
                return;

            LastTeleportationTime = time;
            MapPos = pos;

            // Update note
            AppModel.LocationNotes.UpdateMapPos(Id.Value, pos);

            // Notify model changed
            OnChanged.Enqueue();
        }

        /// <summary>
        /// Marks the upgrade as running with the server's start and finish times; a boost reads
        /// UpgradeFinishTime to price itself.
        /// </summary>
        public void UpgradeStarted(DateTime upgradeStart, DateTime upgradeFinish)
        {
            if (!HasAllianceCity)
                return;

            UpgradeStartTime = upgradeStart;
            UpgradeFinishTime = upgradeFinish;

            IsAllianceCityUpgrading = true;

            OnChanged.Enqueue();
        }

        /// <summary>
        /// Clears the upgrade times and flag. For example, finishing at level 5 with HighestLevel 4
        /// raises HighestLevel to 5 and clears EnemyDowngrades; finishing at a level not above the
        /// highest keeps both unchanged.
        /// </summary>
        public void UpgradeFinished(int level)
        {
            if (!HasAllianceCity)
                return;

            Level = level;

            UpgradeStartTime = null;
            UpgradeFinishTime = null;
            IsAllianceCityUpgrading = false;

            if (Level > HighestLevel)
            {
                HighestLevel = Level;
                EnemyDowngrades = null;
            }

            OnChanged.Enqueue();
        }

        /// <summary>
        /// Sets the level the server reports and credits the returned upgrade resources to the
        /// alliance. The cancel is logged for Level + 1, so level 3 logs 4.
        /// </summary>
        public void UpgradeInterrupted(int level, AllianceResources upgradeResources)
        {
            if (!HasAllianceCity)
                return;

            Level = level;
            IsAllianceCityUpgrading = false;

            UpgradeStartTime = null;
            UpgradeFinishTime = null;

            Alliance.AllianceCityData.AddResources(upgradeResources).LogCityCancelUpgrade(Level + 1);

            OnChanged.Enqueue();
        }

        public void Downgraded(int level, DateTime downgradeTime, AllianceResources downgradeResources)
        {
            if (!HasAllianceCity)
            {
                return;
            }

            // Captured before the setter overwrites it, so the log gets the level the city had
            // before the downgrade, for example 6 when going from 6 to 5.
            var cityLevel = Level;
            Level = level;
            LastDowngradeTime = downgradeTime;

            Alliance.AllianceCityData.AddResources(downgradeResources).LogCityDowngrading(cityLevel);

            // Update note
            AppModel.LocationNotes.UpdateCityLevel(this.Id.Value, level);

            // Notify model changed
            OnChanged.Enqueue();
        }

        /// <summary>
        /// Replaces the alliance's city resources whole with the given value, without merging.
        /// </summary>
        public void ResourcesChanged(AllianceResources resources)
        {
            if (!HasAllianceCity)
            {
                return;
            }

            Alliance.AllianceCityData.Resources = resources;
            OnChanged.Enqueue();
        }

        /// <summary>
        /// Counts enemy downgrades per resulting level, creating the dictionary on first use. Two
        /// calls with 3 give {3: 2}. UpgradeFinished clears the counts when a new highest level is
        /// reached.
        /// </summary>
        public void EnemyDowngraded(int newLevel)
        {
            if (!HasAllianceCity)
            {
                return;
            }

            var enemyDowngrades = Alliance.AllianceCityData.EnemyDowngrades;
            // The assignment expression stores the new dictionary in AllianceCityData and in the
            // local in one step, so later increments land in the stored dictionary.
            enemyDowngrades = enemyDowngrades ?? (Alliance.AllianceCityData.EnemyDowngrades = new Dictionary<int, int>());

            if (!enemyDowngrades.ContainsKey(newLevel))
            {
                enemyDowngrades[newLevel] = 1;
            }
            else
            {
                enemyDowngrades[newLevel]++;
            }

            OnChanged.Enqueue();
        }

        public void RemoveCity()
        {
            if (AllianceCity == null)
                return;

            // The id is taken before AllianceCity is cleared, because the location note is
            // finalized by that id afterwards.
            long id = AllianceCity.Id;

            // Remove city
            AllianceCity = null;
            Alliance = null;

            AppModel.LocationNotes.FinalizeLocation(id);

            // Notify model changed
            OnChanged.Enqueue();
        }

		#endregion

		#region Supporting

        /// <summary>
        /// Gathers the known user, alliance and location ids (this city plus occupied towers) that
        /// have no note yet. It fetches them with one GetNotesCmd and calls onOk from its IfOk, or
        /// calls onOk at once when nothing is missing.
        /// </summary>
        private void LoadNotes(Action onOk)
        {
            List<long> missedUserIds = User.Alliance.GetKnownUserIds().Where(userId => !AppModel.UserNotes.Contains(userId)).ToList();
            List<long> missedAllianceIds = User.Alliance.GetKnownAllianceIds().Where(allianceId => !AppModel.AllianceNotes.Contains(allianceId)).ToList();

            var occupiedTowerIds = new List<long>();
            var towerIds = User.Alliance.Towers.OccupiedTowerIds;
            var cityId = Id;
            if (cityId != null)
            {
                occupiedTowerIds.Add(cityId.Value);
            }
            if (towerIds != null)
            {
                occupiedTowerIds.AddRange(towerIds);
            }
            // When there are no location ids at all, null rather than an empty list is passed to
            // GetNotesCmd.
            List<long> missedLocationIds = occupiedTowerIds.Count != 0 ? occupiedTowerIds.Where(locationId => !AppModel.LocationNotes.Contains(locationId)).ToList() : null;

            if (missedUserIds.Count > 0 || missedAllianceIds.Count > 0 || (missedLocationIds != null && missedLocationIds.Count > 0))
            {
                // Request notes
                var getNotesCmd = new Assets.Model.Gameplay.Common.GetNotesCmd(missedUserIds, missedAllianceIds, missedLocationIds, true, true, true);

                getNotesCmd.IfOk(cmd => onOk()).Execute();
            }
            else
            {
                onOk();
            }
        }

        /// <summary>
        /// Builds CityUserTroopsStats per owner from the city's units that have a negative
        /// TargetUserId and a StateInTargetSector. It returns early when there is no city, no unit,
        /// or no unit that qualifies.
        /// </summary>
        private void CalculateTowerTroopsStats()
        {
            if (!HasAllianceCity)
            {
                return;
            }

            var cityWorldData = AllianceCity.GameData.WorldData;
            if (cityWorldData == null || cityWorldData.Units == null || cityWorldData.Units.Count == 0)
            {
                return;
            }

            var followedUnits = cityWorldData.Units.Where(u => u.TargetUserId < 0 && u.StateInTargetSector != null).ToList();
            if (followedUnits.Count == 0)
            {
                return;
            }

            // A fresh dictionary is built each time, so owners whose units no longer qualify drop
            // out.
            this.CityUserTroopsStats = new Dictionary<long, AllianceUserTroopsStats>();

            // The troops of one owner's units are summed.
            var troopsByUserId = followedUnits.GroupBy(u => u.OwnerUserId).ToDictionary(g => g.Key, g => g.Select(u => u.TroopsPayload.Troops).Aggregate(Assets.Model.Gameplay.Troops.Troops.AddTroops));
            // Each GroupBy group holds at least one unit, so Aggregate needs no seed. Two units of
            // owner 7, for example, give one summed Troops under key 7, which is then turned into
            // that owner's power stats.
            foreach (var pair in troopsByUserId)
            {
                this.CityUserTroopsStats[pair.Key] = TroopsPowerBuilder.CalcTroopsPowerByGroup(pair.Value);
            }
        }

		#endregion
    }
}
