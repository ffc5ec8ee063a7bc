/*
 * Exposes the alliance's missions, read from the alliance game data, alongside the user's own
 * mission records held in UserAllianceData, and queues events when either changes. UpdateImpl
 * takes a snapshot of the current missions by id before it swaps in the new game data, then
 * compares each new mission with that snapshot. Readers return an empty sequence, null or 0 when
 * data is missing. OnChanged is queued both after an update and after a user record is removed.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Common.Events;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances;
using Assets.Model.Gameplay.Alliances.Data;
using AllianceMission = Assets.Model.Base.Gameplay.Alliances.Data.AllianceMission;

namespace Assets.Model.Base.Gameplay.Alliances
{
    /// <summary>
    /// The alliance's missions, read from the alliance data, and the user's own records of them.
    /// </summary>
    public class AllianceMissionWrapper : IAllianceWrapper
    {
        public readonly UserEvent OnChanged = new UserEvent("AllianceMissions.OnChanged");
        public readonly UserEvent<AllianceMission> OnMissionChanged = new UserEvent<AllianceMission>("AllianceMissions.OnMissionChanged");

        /// <summary>
        /// Supplied at construction and not replaced by UpdateImpl; the user-record methods read
        /// and edit it directly.
        /// </summary>
        private readonly UserAllianceData _userAllianceData;
        private AllianceGameData _gameData;

        public AllianceMissionWrapper(UserAllianceData userAllianceData)
        {
            _userAllianceData = userAllianceData;
        }

        /// <summary>
        /// Each mission that is new or whose state, step or points differ from before raises
        /// OnMissionChanged; OnChanged follows once.
        /// </summary>
        public void UpdateImpl(Alliance alliance)
        {
            // Taken before _gameData is replaced, so it holds the previous missions; on the first
            // update it is empty and every mission counts as new. ToDictionary throws if two
            // missions share an id.
            var old = GetAllianceMissions().ToDictionary(m => m.Id);
            _gameData = UpdatableUtils.MustBeUpdatable(alliance.GameData);
            foreach (var mission in GetAllianceMissions())
            {
                AllianceMission before;
                // Example: mission 7 whose Value was 120 and is now 150 is queued. One that
                // differs only in UsersProgress or DateTo is not queued. Missions that disappeared
                // raise no event.
                if (!old.TryGetValue(mission.Id, out before) || before.MissionState != mission.MissionState ||
                    before.LastCompletedStep != mission.LastCompletedStep || before.Value != mission.Value)
                    OnMissionChanged.Enqueue(mission);
            }
            OnChanged.Enqueue();
        }

        public IEnumerable<AllianceMission> GetAllianceMissions()
        {
            return _gameData != null && _gameData.Missions != null ? _gameData.Missions : Enumerable.Empty<AllianceMission>();
        }

        public AllianceMission GetAllianceMission(long id)
        {
            return GetAllianceMissions().FirstOrDefault(m => m.Id == id);
        }

        public double GetAllProgress(AllianceMission mission)
        {
            // The alliance-wide total, not any single member's share.
            return mission.Value;
        }

        /// <summary>
        /// 0 for a member who has gathered nothing.
        /// </summary>
        public double GetUserProgress(AllianceMission mission, long userId)
        {
            double points;
            return mission.UsersProgress != null && mission.UsersProgress.TryGetValue(userId, out points) ? points : 0;
        }

        public void RemoveUserAllianceMission(long allianceId, long id)
        {
            // Removes every record that matches both ids. OnChanged is queued even when the list
            // is null or nothing matched.
            if (_userAllianceData.Missions != null)
                _userAllianceData.Missions.RemoveAll(m => m.AllianceId == allianceId && m.Id == id);
            OnChanged.Enqueue();
        }

        public AllianceMissionForUser GetUserAllianceMission(long allianceId, long id)
        {
            // Null when there is no list or no record matches.
            return _userAllianceData.Missions == null
                ? null
                : _userAllianceData.Missions.FirstOrDefault(m => m.AllianceId == allianceId && m.Id == id);
        }
    }
}
