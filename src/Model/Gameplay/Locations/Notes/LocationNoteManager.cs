/*
 * Keeps the client's cache of location notes for mines, towers and alliance cities, and answers
 * map queries and game-rule checks over it. Methods that scan or change the inherited Notes
 * dictionary do so inside lock (Notes). Queries return new lists, but the note objects in them are
 * the cached ones. Writes raise OnNoteChanged for each changed id, and Update and FinalizeLocation
 * also raise OnChanged. All mine lifetime math (stop time, hourly rate, remaining resources) is
 * built on GetMineStopTime, with the current time taken from the user context's Normalization.Time
 * or from AppModel.ServerTime.UtcNow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Model.Common.Events;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Static;
using Assets.Serialization;
using MapRect = Assets.Model.Base.Gameplay.Map.MapRect;

using Assets.Model.Base.Gameplay.Alliances;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Static;
namespace Assets.Model.Gameplay.Locations.Notes
{
	public class LocationNoteManager : NoteManager<LocationNote>
	{
		/// <summary>
		/// General change event with no payload. It is enqueued by Update, FinalizeLocation and the
		/// PostUpdate override.
		/// </summary>
		public EventNoExcept OnChanged = new EventNoExcept("LocationsNotes.OnChanged");
		/// <summary>
		/// Carries the id of one changed note. UpdateAllianceOwner raises only this event, not
		/// OnChanged.
		/// </summary>
		public EventNoExcept<long> OnNoteChanged = new EventNoExcept<long>("LocationNotes.OnNoteChanged");

		// The later client's name for OnNoteChanged.
		public EventNoExcept<long> NoteChanged { get { return OnNoteChanged; } }

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Sets the occupying alliance on every listed note under a single lock and enqueues
		/// OnNoteChanged once per updated id. Ids with no cached note are logged and skipped.
		/// </summary>
		public void UpdateAllianceOwner(IEnumerable<long> ids, long allianceId)
		{
			lock (Notes)
			{
				foreach (var id in ids)
				{
					var note = this[id];
					if (note == null)
					{
						Log.WarnFormat("Tower note does not finded [id: {0}]", id);
						continue;
					}

					note.OccupantAllianceId = allianceId;
					OnNoteChanged.Enqueue(id);
				}
			}
		}

		/// <summary>
		/// Override of the base class hook. It raises only the general event because it has no id
		/// to report.
		/// </summary>
		protected override void PostUpdate()
		{
			OnChanged.Enqueue();
		}

		/// <summary>
		/// After one note changed: its own event, then the general one.
		/// </summary>
		private void PostUpdate(long id)
		{
			OnNoteChanged.Enqueue(id);
			OnChanged.Enqueue();
		}

		/// <summary>
		/// Notes not in the cache are skipped; the change events fire after the lock is released.
		/// </summary>
		private void Update(long id, Action<LocationNote> action)
		{
			lock (Notes)
			{
				LocationNote note;
				if (!Notes.TryGetValue(id, out note))
					return;
				// The action receives the cached object itself, so its edits are seen by every
				// holder of that note.
				action(note);
			}

			PostUpdate(id);
		}

		/// <summary>
		/// Stop time is TimeFound plus TimeToLiveDays. For example, a mine found at noon with 1.5
		/// days to live stops at midnight two days later. A note without MineInfo throws
		/// ArgumentException, so only mines may be passed.
		/// </summary>
		private static DateTime GetMineStopTime(LocationNote location)
		{
			if (location.MineInfo == null)
				throw new ArgumentException("location is not Mine");

			return location.MineInfo.TimeFound + TimeSpan.FromDays(location.MineInfo.TimeToLiveDays);
		}

		/// <summary>
		/// Groups ids by the SegmentId of the note that GetMineById returns, keeping input order
		/// within each list. An id with no cached note is still grouped, under its placeholder
		/// note's SegmentId. Duplicate ids appear twice.
		/// </summary>
		public Dictionary<int, List<long>> GetLocationIdsBySegment(IEnumerable<long> ids)
		{
			var idsBySegmentId = new Dictionary<int, List<long>>();
			foreach (var id in ids)
			{
				var segmentId = GetMineById(id).SegmentId;

				List<long> segmentLocationIds;
				if (!idsBySegmentId.TryGetValue(segmentId, out segmentLocationIds))
					idsBySegmentId.Add(segmentId, segmentLocationIds = new List<long>());

				segmentLocationIds.Add(id);
			}
			return idsBySegmentId;
		}

		/// <summary>
		/// Never returns null: an unknown id gets a new note with that id and an empty name. A note
		/// with neither TowerInfo nor MineInfo is given a MineInfo with TypeId -1. For a cached
		/// note, this change is made on the cached object.
		/// </summary>
		public LocationNote GetMineById(long locationId)
		{
			LocationNote locationNote;
			lock (Notes)
			{
				Notes.TryGetValue(locationId, out locationNote);
			}

			if (locationNote == null)
			{
				locationNote = new LocationNote
				{
					Id = locationId,
					Name = string.Empty
				};
			}
			if (locationNote.TowerInfo == null && locationNote.MineInfo == null)
			{
				locationNote.MineInfo = new LocationNoteMineData
				{
					TypeId = -1
				};
			}
			return locationNote;
		}

		/// <summary>
		/// Null input returns null rather than an empty list. Each cached note is kept if any input
		/// id matches it, so the result follows cache order, duplicate input ids still yield each
		/// note once, and unknown ids are ignored.
		/// </summary>
		public List<LocationNote> GetByIds(IEnumerable<long> locationIds)
		{
			if (locationIds == null)
				return null;

			lock (Notes)
			{
				return Notes.Values.Where(note => locationIds.Any(locationId => note.Id == locationId)).ToList();
			}
		}

		/// <summary>
		/// Lists notes inside rect, with inclusive bounds, skipping notes without MapPos. Mines are
		/// also skipped once expired, or when their type's level equals a level chosen from the
		/// user: 1 for users at level 25 or above, otherwise 4. A level 30 user therefore has level
		/// 1 mines hidden and level 4 mines shown.
		/// </summary>
		public List<LocationNote> GetByMapRect(MapRect rect)
		{
			var residenceLocations = new List<LocationNote>();
			DateTime serverTime;
			int level;

			// Level and time are read in a short-lived user context that closes before the Notes
			// lock is taken, so this method never holds both at once.
			using (var context = AppModel.ReadUserOrUseCurrent())
			{
				level = context.Experience.Level >= 25 ? 1 : 4;
				serverTime = context.Normalization.Time;
			}

			lock (Notes)
			{
				foreach (var note in Notes.Values)
				{
					if (note.IsMine)
					{
						var mineEndTime = GetMineStopTime(note);
						if (serverTime >= mineEndTime)
							continue;

						var type = StaticData.Current.MineData.GetMineType(note.MineInfo.TypeId);
						if (type.Level == level)
							continue;
					}

					var pos = note.MapPos;
					if (pos == null || rect.X1 > pos.X || pos.X > rect.X2 || rect.Y1 > pos.Y || pos.Y > rect.Y2)
						continue;

					residenceLocations.Add(note);
				}
			}
			return residenceLocations;
		}

		/// <summary>
		/// Uses the same inclusive rect test as GetByMapRect, but only notes with TowerInfo qualify
		/// and there is no time or level filter.
		/// </summary>
		public List<LocationNote> GetTowersByMapRect(MapRect rect)
		{
			var towers = new List<LocationNote>();
			lock (Notes)
			{
				foreach (var note in Notes.Values)
				{
					if (note.TowerInfo == null)
						continue;

					var pos = note.MapPos;
					if (pos == null || rect.X1 > pos.X || pos.X > rect.X2 || rect.Y1 > pos.Y || pos.Y > rect.Y2)
						continue;

					towers.Add(note);
				}
			}
			return towers;
		}

		/// <summary>
		/// A null note, a note the user occupies, or a note without MineInfo passes. Otherwise the
		/// bounds decide. If both bounds are null, the user passes. Equal bounds such as 10 and 10
		/// skip the check and pass. If the minimum is above the maximum, for example 20 and 10, the
		/// maximum becomes 200, so a level 25 user passes and a level 15 user fails. If only one
		/// bound is set, the test needs both, so the result is false.
		/// </summary>
		public bool AllowAttackRaidByLevel(UserReadContext user, LocationNote note)
		{
			if (note == null)
				return true;

			var userId = user.Id;
			var result = true;

			var mineInfo = note.MineInfo;
			var userLevel = user.Experience.Level;

			int? maximumLevelForAttackers = null;
			int? minimalLevelForAttackers = null;

			var occupant = note.OccupantUserId;
			if ((occupant != null && occupant == userId) == false && mineInfo != null)
			{
				maximumLevelForAttackers = mineInfo.AttackersMaximalLevel;
				minimalLevelForAttackers = mineInfo.AttackersMinimalLevel;
				if (maximumLevelForAttackers != null || minimalLevelForAttackers != null)
				{
					if (maximumLevelForAttackers != minimalLevelForAttackers || maximumLevelForAttackers == null !=
					    (minimalLevelForAttackers == null))
					{
						if (minimalLevelForAttackers != null && maximumLevelForAttackers != null &&
						    minimalLevelForAttackers.Value > maximumLevelForAttackers.Value
						)
							maximumLevelForAttackers = 200;

						result = maximumLevelForAttackers != null && userLevel <= maximumLevelForAttackers.Value &&
						         minimalLevelForAttackers != null && userLevel >= minimalLevelForAttackers.Value;
					}
				}
			}
			return result;
		}

		// in hours
		public double GetMineResourcePerHour(LocationNote locationNote)
		{
			// Spreads ResourceTotal evenly over the lifetime. For example, 4800 over 2 days gives
			// 4800 / 2 / 24 = 100 per hour.
			return locationNote.MineInfo.ResourceTotal
				/ locationNote.MineInfo.TimeToLiveDays
				/ 24.0;
		}

		/// <summary>
		/// Negative once the stop time has passed, and never null despite the nullable type.
		/// Non-mines throw through GetMineStopTime.
		/// </summary>
		public TimeSpan? GetLeftMineStopTime(LocationNote locationNote)
		{
			return GetMineStopTime(locationNote) - AppModel.ServerTime.UtcNow;
		}

		/// <summary>
		/// Multiplies the remaining hours by the hourly rate. For example, 3 hours left at 100 per
		/// hour gives 300. The result is 0 at or after the stop time, and MineInfo.Resources is not
		/// consulted.
		/// </summary>
		public double GetMineRemainingResources(LocationNote location)
		{
			var currentTime = AppModel.ServerTime.UtcNow;
			var stopTime = GetMineStopTime(location);
			if (stopTime <= currentTime)
			{
				return 0;
			}

			var leftTimeHours = (stopTime - currentTime).TotalHours;
			var maxResourceHour = GetMineResourcePerHour(location);
			var result = leftTimeHours * maxResourceHour;
			return result;
		}

        /// <summary>
        /// Clears the occupant, sets Finalized, and for dynamic mines sets Resources to 0, which
        /// ValidateMine then treats as finalized. Unlike Update, the events are enqueued while the
        /// lock is still held. A missing note is logged and skipped.
        /// </summary>
        public void FinalizeLocation(long id) {
            lock (Notes) {
                LocationNote note;
                Notes.TryGetValue(id, out note);
                if (note == null) {
                    Log.WarnFormat("Location note does not finded [id: {0}]", id);
                    return;
                }

                note.OccupantUserId = null;
                note.Finalized = true;
                if(note.IsDynamicMine)
                    note.MineInfo.Resources = 0;

                PostUpdate(id);
            }
        }

        /// <summary>
        /// Candidates come only from the radar ids cached on the user, not from the whole cache.
        /// Time, level and a copy of the ids are taken inside the user context. Each id is then
        /// looked up under the Notes lock and kept only if it is a mine that passes ValidateMine.
        /// With no cached radar ids, the result is empty.
        /// </summary>
        public List<LocationNote> GetAvailableMines() {
            DateTime now;
            int level;
            long[] locationIds = null;
            using (var userSearch = AppModel.ReadUserOrUseCurrent()) {
                now = userSearch.Normalization.Time;
                level = userSearch.Experience.Level;
                if (userSearch.Locations.CachedRadarLocationsIds != null)
                    locationIds = userSearch.Locations.CachedRadarLocationsIds.ToArray();
            }
            var result = new List<LocationNote>();
            if (locationIds == null)
                return result;
            lock (Notes) {
                foreach (long locationId in locationIds) {
                    var note = this[locationId];
                    if (note == null || !note.IsMine)
                        continue;
                    if (!ValidateMine(note, now, level))
                        continue;
                    result.Add(note);
                }
            }
            return result;
        }

        /// <summary>
        /// Uses AppModel.Map.IsInRect for the area test instead of the inline bound checks used by
        /// the other rect queries.
        /// </summary>
        public List<LocationNote> GetCitiesByMapRect(MapRect rect)
        {
            return GetNotesBase(note => note.IsCity && AppModel.Map.IsInRect(note.MapPos, rect));
        }

        /// <summary>
        /// Returns true as soon as any id's city is under novice protection. Null or empty input
        /// gives false.
        /// </summary>
        public bool IsAllianceCitiesUnderNoviceProtection(params long[] ids)
        {
            if (ids == null || ids.Length == 0)
                return false;
            foreach (var id in ids)
            {
                if (IsAllianceCityUnderNoviceProtection(AppModel.LocationNotes[id]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True while the hours since LastDowngradeTime are at most DowngradeBlockingPeriodHours.
        /// For example, a downgrade 10 hours ago with a 24-hour period is still blocking.
        /// Non-cities, cities never downgraded, and missing AllianceCityData all give false.
        /// </summary>
        public bool IsAllianceCityInDowngradeBlockingPeriod(LocationNote note)
        {
            if (note == null || !note.IsCity ||
                !note.CityInfo.LastDowngradeTime.HasValue ||
                StaticData.Current.AllianceCityData == null)
                return false;

            return (AppModel.ServerTime.UtcNow - note.CityInfo.LastDowngradeTime.Value).TotalHours <=
                   StaticData.Current.AllianceCityData.DowngradeBlockingPeriodHours;
        }

        /// <summary>
        /// Applies the same window test starting from CityInfo.TimeCreated, using
        /// AllianceCityProtectionPeriodHours. It is also false while the AllianceCitiesEnabled
        /// feature is off.
        /// </summary>
        public bool IsAllianceCityUnderNoviceProtection(LocationNote note) {
            if (note == null || !note.IsCity || StaticData.Current.AllianceCityData == null)
                return false;
            return AppModel.Settings.Features.AllianceCitiesEnabled && (AppModel.ServerTime.UtcNow - note.CityInfo.TimeCreated).TotalHours <= StaticData.Current.AllianceCityData.AllianceCityProtectionPeriodHours;
        }

        /// <summary>
        /// Goes through Update, so an uncached id changes nothing and raises no events. A cached
        /// non-city note is left unchanged but still raises both events.
        /// </summary>
        public void UpdateCityLevel(long id, int level) {
            Update(id, (note) => {
                if(note == null || !note.IsCity)
                    return;
                note.CityInfo.Level = level;
            });
        }

        /// <summary>
        /// Follows the same path as UpdateCityLevel. A null pos is stored as given, which drops the
        /// note from GetByMapRect and GetTowersByMapRect.
        /// </summary>
        public void UpdateMapPos(long id, MapPos pos) {
            Update(id, (note) => {
                if(note == null)
                    return;
                note.MapPos = pos;
            });
        }

        /// <summary>
        /// A position is rejected if any note sits exactly on (x, y) or any city lies in the square
        /// of CityBlockSize around it. For example, block size 3 at (10, 10) tests the rect (7, 7)
        /// to (13, 13). With the feature off, every position is rejected.
        /// </summary>
        public bool ValidateCityPos(int x, int y) {
            if (!AppModel.Settings.Features.AllianceCitiesEnabled)
                return false;

            var blockSize = StaticData.Current.AllianceCityData.CityBlockSize;
            MapRect rect = new MapRect(x - blockSize, y - blockSize, x + blockSize, y + blockSize);
            lock (Notes) {
                foreach (var kvp in Notes) {
                    var note = kvp.Value;
                    if (note == null || note.MapPos == null)
                        continue;
                    if (note.MapPos.X == x && note.MapPos.Y == y)
                        return false;
                    if (note.IsCity && rect.IsInside(note.MapPos))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Dynamic mines fail when Resources is 0, or when FreeFrom plus the feature's idle timeout
        /// is at or before now. Other mines fail at or after their stop time. After that, the user
        /// level must reach AttackersMinimalLevel. Above AttackersMaximalLevel, the mine stays
        /// valid only if the current user occupies it.
        /// </summary>
        private static bool ValidateMine(LocationNote note, DateTime now, int level) {
            bool isDynamicMine = note.IsDynamicMine;
            if (isDynamicMine) {
                var idleHours = AppModel.Settings.Features.DynamicMines.GetFreeMineInactivityTimeoutHours();
                bool isMineFinalized = note.MineInfo.Resources == 0;
                //When mine update comes from alliance report, it can be pretty old. This volatility of data can cause pretty weird situations
                bool isLongIdle = note.MineInfo.FreeFrom.HasValue && note.MineInfo.FreeFrom.Value.AddHours(idleHours) <= now;
                //Mines don't go away while they are occupied
                if (isMineFinalized || isLongIdle)
                    return false;
            }
            else {
                var stopTime = GetMineStopTime(note);
                if (now >= stopTime)
                    return false;
            }

            if (note.MineInfo.AttackersMinimalLevel.HasValue && note.MineInfo.AttackersMinimalLevel.Value > level)
                return false;

            if (note.MineInfo.AttackersMaximalLevel.HasValue && note.MineInfo.AttackersMaximalLevel.Value < level)
                return note.OccupantUserId.HasValue && note.OccupantUserId == AppModel.UserId;

            return true;
        }

        /// <summary>
        /// The predicate runs on every cached note while the Notes lock is held.
        /// </summary>
        private List<LocationNote> GetNotesBase(Func<LocationNote, bool> validator)
        {
            var result = new List<LocationNote>();
            lock (Notes)
            {
                foreach (var note in Notes.Values)
                {
                    if (validator(note))
                        result.Add(note);
                }
            }
            return result;
        }
	}
}
