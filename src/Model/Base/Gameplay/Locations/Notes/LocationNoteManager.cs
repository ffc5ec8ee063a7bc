/*
 * Keeps a cache of location notes keyed by location id and answers map, mine, tower and city
 * queries from it. Every direct access to the Notes dictionary in this class happens inside lock
 * (Notes). The methods that change occupancy, ownership or a whole location call PostUpdate for
 * each id they change. Mine visibility runs through ValidateMine, which uses the free-from
 * inactivity timeout for dynamic mines and GetMineStopTime for the others.
 * GetMineRemainingResources and GetLeftMineStopTime build on the same stop time. City checks
 * compare server time against the static alliance-city periods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Alliances;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.Model.Base.Gameplay.Locations.Notes {
    public class LocationNoteManager : NoteManager<long, LocationNote> {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns false when no note existed for the id. Unlike the other changes here, it does
        /// not call PostUpdate.
        /// </summary>
        public bool Remove(long locationId) {
            lock (Notes) {
                return Notes.Remove(locationId);
            }
        }

        /// <summary>
        /// Frees a dynamic mine: clearing the occupant and setting FreeFrom starts the inactivity
        /// timeout that ValidateMine and GetMineStopTime measure from. A missing note, or one that
        /// is not a dynamic mine, is only logged and left unchanged.
        /// </summary>
        public void RemoveDynamicMineOccupant(long id, DateTime freeFrom) {
            lock (Notes) {
                LocationNote note;
                Notes.TryGetValue(id, out note);
                if (note == null || !note.IsDynamicMine) {
                    Log.WarnFormat("Location note does not finded [id: {0}]", id);
                    return;
                }

                note.OccupantUserId = null;
                note.MineInfo.FreeFrom = freeFrom;

                PostUpdate(id);
            }
        }

        /// <summary>
        /// Marks the location finalized and unoccupied. For a dynamic mine, setting Resources to 0
        /// makes ValidateMine treat it as finished, so it drops out of map and radar results. A
        /// finalized city is skipped by GetByMapRect.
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
        /// Returns true as soon as any id's note is a protected alliance city; null or empty input
        /// gives false. Notes are looked up through AppModel.LocationNotes, not through this
        /// instance's dictionary.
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
        /// The boundary is inclusive: with a 24-hour period, a city created 23.5 or exactly 24
        /// hours ago is protected, but one created 24.1 hours ago is not. Missing static data or a
        /// disabled feature flag both give false.
        /// </summary>
        public bool IsAllianceCityUnderNoviceProtection(LocationNote note) {
            if (note == null || !note.IsCity || StaticData.Current.AllianceCityData == null)
                return false;
            return AppModel.Settings.Features.AllianceCitiesEnabled && (AppModel.ServerTime.UtcNow - note.CityInfo.TimeCreated).TotalHours <= StaticData.Current.AllianceCityData.AllianceCityProtectionPeriodHours;
        }

        /// <summary>
        /// Uses the same inclusive hour comparison as novice protection, but measured from
        /// LastDowngradeTime and without the feature flag check. A city that was never downgraded
        /// is never blocked.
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
        /// Ids with no note are logged and skipped, so the remaining ids still get the new
        /// alliance. PostUpdate runs once per updated id.
        /// </summary>
        public void UpdateAllianceOwner(IEnumerable<long> ids, long allianceId) {
            lock (Notes) {
                foreach (var id in ids) {
                    var note = this[id];
                    if (note == null) {
                        Log.WarnFormat("Tower note does not finded [id: {0}]", id);
                        continue;
                    }

                    note.OccupantAllianceId = allianceId;
                    PostUpdate(id);
                }
            }
        }

        /// <summary>
        /// Goes through the base Update with a callback; non-city notes are left as they are.
        /// </summary>
        public void UpdateLastDowngradeTime(long id, DateTime downgradeTime) {
            Update(id, (note) => {
                if(!note.IsCity)
                    return;
                note.CityInfo.LastDowngradeTime = downgradeTime;
            });
        }

        public void UpdateMapPos(long id, MapPos pos) {
            Update(id, (note) => {
                if(note == null)
                    return;
                note.MapPos = pos;
            });
        }

        /// <summary>
        /// Null and non-city notes are ignored, so only city notes get a level.
        /// </summary>
        public void UpdateCityLevel(long id, int level) {
            Update(id, (note) => {
                if(note == null || !note.IsCity)
                    return;
                note.CityInfo.Level = level;
            });
        }

        /// <summary>
        /// Only refreshes an existing note from the location. A location with no note is ignored
        /// rather than added.
        /// </summary>
        public void Update(Location location) {
            lock (Notes) {
                var note = this[location.Id];
                if (note == null)
                    return;
                note.Update(location);
                PostUpdate(location.Id);
            }
        }

        /// <summary>
        /// A dynamic mine stops FreeFrom plus the configured inactivity hours after it was freed.
        /// While it is occupied (no FreeFrom), the result is default(DateTime), the earliest
        /// possible date. Other mines stop TimeToLiveDays after TimeFound: found at 10:00 with 2.5
        /// days, the stop is 60 hours later, at 22:00 two days on. Throws when the note has no mine
        /// data.
        /// </summary>
        private static DateTime GetMineStopTime(LocationNote location) {
            if (location.MineInfo == null)
                throw new ArgumentException("location is not Mine");

            if (location.IsDynamicMine)
            {
                return location.MineInfo.FreeFrom.HasValue 
                ? location.MineInfo.FreeFrom.Value.AddHours(AppModel.Settings.Features.DynamicMines.GetFreeMineInactivityTimeoutHours())
                : new DateTime();
            }
            else
                return location.MineInfo.TimeFound + TimeSpan.FromDays(location.MineInfo.TimeToLiveDays);
        }
        
        /// <summary>
        /// Groups ids by the segment of their note and keeps input order inside each list; a
        /// duplicate id appears twice. GetMineById supplies a placeholder for unknown ids, so they
        /// are grouped too. Null or empty input returns null, not an empty dictionary.
        /// </summary>
        public Dictionary<int, List<long>> GetLocationIdsBySegment(ICollection<long> ids)
        {
            if(ids == null || ids.Count == 0)
                return null;
            var result = new Dictionary<int, List<long>>();
            foreach (var id in ids)
            {
                var segment = GetMineById(id).SegmentId;
                List<long> values;
                if (!result.TryGetValue(segment, out values))
                    result.Add(segment, values = new List<long>());
                values.Add(id);
            }
            return result;
        }

        /// <summary>
        /// Never returns null: a missing id yields a new placeholder note that is not added to the
        /// cache. When a cached note has no tower, mine or city data, the MineInfo assignment
        /// changes that cached note itself, so later callers also see the TypeId -1 mine data.
        /// </summary>
        public LocationNote GetMineById(long locationId) {
            LocationNote note;
            lock (Notes)
                Notes.TryGetValue(locationId, out note);

            if (note == null)
                note = new LocationNote() { Id = locationId, Name = string.Empty };

            //make undefined location always a mine

            if (note.TowerInfo == null &&
                note.MineInfo == null &&
                note.CityInfo == null)
                note.MineInfo = new LocationNoteMineData() { TypeId = -1 };

            return note;
        }

        /// <summary>
        /// Result order follows the cache, not locationIds. Ids with no note are omitted and
        /// duplicates are not repeated. locationIds is enumerated once per cached note, so a lazy
        /// sequence is re-run each time. Null input returns null.
        /// </summary>
        public List<LocationNote> GetByIds(IEnumerable<long> locationIds)
        {
            if (locationIds == null)
                return null;

            lock (Notes)
                return Notes.Values.Where(note => locationIds.Contains(note.Id)).ToList();
        }

        /// <summary>
        /// Time and level come from the user's normalization and experience data, not from server
        /// time, so mine expiry is judged against that time.
        /// </summary>
        public List<LocationNote> GetByMapRect(MapRect rect)
        {
            var result = new List<LocationNote>();
            DateTime now;
            int level;
            using (var userSearch = AppModel.ReadUserOrUseCurrent()) {
                now = userSearch.Normalization.Time;
                level = userSearch.Experience.Level;
            }
            lock (Notes) {
                foreach (var note in Notes.Values)
                {
                    if (note.IsMine && !ValidateMine(note, now, level))
                        continue;

                    if (note.IsCity && note.Finalized) //don't show destroyed cities
                        continue;

                    var pos = note.MapPos;
                    // Bounds are inclusive on all sides: with X1=0 and X2=10, a note at X=10 is
                    // included and one at X=11 is not. Notes without a position are skipped.
                    if (pos != null && rect.X1 <= pos.X && pos.X <= rect.X2 && rect.Y1 <= pos.Y && pos.Y <= rect.Y2)
                        result.Add(note);
                }
            }
            return result;
        }

        /// <summary>
        /// Only radar-cached ids are considered. They are copied to an array while the user data is
        /// open, and the note lookups run after it is disposed. Without a cache the result is an
        /// empty list.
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
        /// A dynamic mine fails when Resources is 0, or when FreeFrom plus the inactivity hours is
        /// at or before now; an occupied one (no FreeFrom) never times out. Other mines fail at or
        /// after their stop time. The level window then applies: a level below
        /// AttackersMinimalLevel always fails. Above AttackersMaximalLevel the mine stays valid
        /// only for its current occupant; for example, with a maximum of 10 and level 12 it passes
        /// only when OccupantUserId equals AppModel.UserId.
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
        /// Uses AppModel.Map.IsInRect for the position test instead of the inline bounds check in
        /// GetByMapRect. Towers are not filtered by finalization.
        /// </summary>
        public List<LocationNote> GetTowersByMapRect(MapRect rect) {
            return GetNotesBase(note => note.IsTower && AppModel.Map.IsInRect(note.MapPos, rect));
        }

        public List<LocationNote> GetCitiesByMapRect(MapRect rect)
        {
            return GetNotesBase(note => note.IsCity && AppModel.Map.IsInRect(note.MapPos, rect));
        }


        /// <summary>
        /// The validator runs while the lock on Notes is held, so a slow validator delays every
        /// other method of this class for that time.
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

        /// <summary>
        /// Spreads ResourceTotal evenly over the lifetime: 4800 over 2 days gives 4800 / 2 / 24 =
        /// 100 per hour. Because this is double division, a TimeToLiveDays of 0 yields infinity or
        /// NaN instead of throwing.
        /// </summary>
        public double GetMineResourcePerHour(LocationNote locationNote) {
            return locationNote.MineInfo.ResourceTotal / locationNote.MineInfo.TimeToLiveDays / 24;
        }

        /// <summary>
        /// Returns null for an occupied dynamic mine, whose stop time would be the default date.
        /// The result turns negative once the stop time has passed.
        /// </summary>
        public TimeSpan? GetLeftMineStopTime(LocationNote locationNote)
        {
            if (locationNote.IsDynamicMine && !locationNote.MineInfo.FreeFrom.HasValue)
                return null;
            return GetMineStopTime(locationNote) - AppModel.ServerTime.UtcNow;
        }

        /// <summary>
        /// A linear estimate from the hourly rate: 30 hours left at 100 per hour gives 3000. It is
        /// zero once the stop time is reached, which includes an occupied dynamic mine because its
        /// stop time is the default date.
        /// </summary>
        public double GetMineRemainingResources(LocationNote location)
        {
            DateTime now = AppModel.ServerTime.UtcNow;
            var stopTimeUtc = GetMineStopTime(location);
            if (stopTimeUtc <= now)
                return 0;
            var hoursLeft = (stopTimeUtc - now).TotalHours;
            var resourcePerHour = GetMineResourcePerHour(location);
            return hoursLeft * resourcePerHour;
        }

        /// <summary>
        /// A position is rejected when the feature is off, when any note already sits on exactly
        /// that cell, or when a city lies in the square reaching blockSize cells each way. For
        /// example, blockSize 3 at (10,10) checks from (7,7) to (13,13).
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
    }
}
