/*
 * Writable alliance model for the current user. It exposes the sub-wrappers as their writable
 * types, edits the user's alliance data and the loaded alliance, and keeps the loaded alliance in
 * step with the user's alliance id. RefreshAlliance chooses between loading with GetAllianceCmd,
 * clearing, and refreshing with AllianceRefreshCmd. Only one such command is held in _cmd at a
 * time, and refreshes are spaced by a tick-count stamp. A finished load writes the reply into
 * Alliance, rebinds the sub-wrappers, then fetches missing notes and refreshes the city.
 */
using System;
using System.Linq;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.Alliances.Cities;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Users;
using Assets.Model.Network.GameServer;
using JetBrains.Annotations;
using System.Collections.Generic;

namespace Assets.Model.Gameplay.Alliances
{
    public class AllianceWrapper : AllianceWrapperReadOnly
    {
        /// <summary>
        /// These casts hold because the base constructor creates each sub-wrapper as the writable
        /// type.
        /// </summary>
        public new MembershipWrapper Membership { get { return (MembershipWrapper)base.Membership; } }
        public new KnownAllianceWrapper KnownAlliances { get { return (KnownAllianceWrapper)base.KnownAlliances; } }
        public new AlliancePermissionWrapper Permissions { get { return (AlliancePermissionWrapper)base.Permissions; } }
        public new AllianceTowerWrapper Towers { get { return (AllianceTowerWrapper)base.Towers; } }
        public new AllianceCityWrapper City { get { return (AllianceCityWrapper)base.City; } }

        /// <summary>
        /// The user-data properties work without a loaded alliance; those that go through Alliance
        /// or its GameData need it loaded.
        /// </summary>
        public new long? UserAllianceId { get { return UserAllianceData.AllianceId; } set { UserAllianceData.AllianceId = value; } }
        public new AllianceMemberRankId? UserRankId { get { return UserAllianceData.RankId; } set { UserAllianceData.RankId = value; } }
        public new int TowerUpdatesToday { get { return UserAllianceData.TowerUpdatesToday; } set { UserAllianceData.TowerUpdatesToday = value; } }
        public new string Name { get { return Alliance.Name; } set { Alliance.Name = value; } }
        public new long Revision { get { return Alliance.GameData.Revision; } set { Alliance.GameData.Revision = value; } }

        public int UserMobilizersCount { get { return UserAllianceData.MobilizersCount; } set { UserAllianceData.MobilizersCount = value; } }

        public new bool DeletionInProgress { get { return Alliance.GameData.DeletionInProgress; } set { Alliance.GameData.DeletionInProgress = value; } }
        public new DateTime? DeletionTime { get { return Alliance.GameData.DeletionTime; } set { Alliance.GameData.DeletionTime = value; } }

        public new DateTime? UserJoinDate { get { return UserAllianceData.JoinDate; } set { UserAllianceData.JoinDate = value; } }
        public void AddUserInvitation(UserAllianceInvitation invitation) { UserAllianceData.Invitations.Add(invitation); }
        /// <summary>
        /// Removes every entry for that alliance, duplicates included; an id with no entry changes
        /// nothing.
        /// </summary>
        public void RemoveUserInvitation(long allianceId) { UserAllianceData.Invitations.RemoveAll(i => i.AllianceId == allianceId); }
        public void AddUserRequest(UserAllianceRequest request) { UserAllianceData.Requests.Add(request); }
        public void RemoveUserRequest(long allianceId) { UserAllianceData.Requests.RemoveAll(r => r.AllianceId == allianceId); }

        public void SetKnownAllianceData(KnownAllianceData data) { Alliance.GameData.KnownAllianceData = data; }
        public void SetAcademyData(AllianceAcademyData data) { Alliance.GameData.AcademyData = data; }

        public new AllianceMessageData Message { get { return Alliance.GameData.MessageData; } set { Alliance.GameData.MessageData = value; } }

        /// <summary>
        /// Does nothing until an alliance is loaded. Otherwise it updates the game data in place,
        /// then rebinds the sub-wrappers so they see it, which also raises OnChanged.
        /// </summary>
        public void Update(UserEditContext user, AllianceGameData gameData)
        {
            if (Alliance != null)
            {
                Alliance.GameData.Update(user, gameData);
                ((IAllianceWrapper)this).UpdateImpl(Alliance);
            }
        }

        /// <summary>
        /// Minimum spacing in milliseconds, so 30 seconds, between a refresh and the next guarded
        /// request.
        /// </summary>
        public const int AllianceRefreshTimeOut = 30000;
        /// <summary>
        /// Tick count when the last refresh was sent. Starting at Int32.MaxValue means the first
        /// check finds no recent refresh.
        /// </summary>
        private volatile int _allianceRefreshTimeMs = Int32.MaxValue;
        /// <summary>
        /// The request in flight, or null; volatile so each read sees the latest write.
        /// </summary>
        private volatile IGameCmd _cmd;

        public AllianceWrapper(User user, UserWrapper wrapper)
            : base(user, wrapper)
        {
        }

        /// <summary>
        /// Only one request runs at a time, and _cmd is cleared when that request finishes.
        /// Otherwise this reconciles the loaded alliance with the user's AllianceId: it loads on
        /// joining, clears on leaving, reloads on switching, or refreshes. A refresh asked after a
        /// change the user has just made to the alliance (changed) is not held back by the
        /// 30-second spacing, so its reply brings that change.
        /// </summary>
        public void RefreshAlliance(bool changed = false)
        {
            if (_cmd != null)
                return;
            if (Alliance == null)
            {
                if (UserAllianceData.AllianceId != null)
                    InitAlliance();
            }
            else
            {
                if (UserAllianceData.AllianceId == null)
                {
                    Alliance = null;
                    // The city goes with the alliance, so none of a former alliance stays loaded.
                    City.RemoveCity();
                    OnChanged.Enqueue();
                }
                else if (Alliance.Id != UserAllianceData.AllianceId.GetValueOrDefault() || UserAllianceData.AllianceId == null)
                {
                    Alliance = null;
                    InitAlliance();
                }
                else
                    UpdateAlliance(changed);
            }
            // Runs on every call that gets past the in-flight check, whichever branch was taken,
            // even when that branch sent no request.
            City.RefreshCity();
        }

        /// <summary>
        /// True while the last refresh is under 30 seconds old. For example, with a stamp of
        /// 100000, a check at 120000 gives a gap of 20000, so it returns true and the caller skips.
        /// At 131000 the gap is 31000, so it returns false. A tick count below the stamp, as after
        /// the counter wraps, also returns false.
        /// </summary>
        private bool CheckTimeout()
        {
            int tim = _allianceRefreshTimeMs;
            if (tim != Int32.MinValue)
            {
                int curTim = Environment.TickCount;
                if (curTim >= tim && curTim - tim < AllianceRefreshTimeOut)
                    return true;
            }
            return false;
        }

        private void UpdateAlliance(bool changed)
        {
            if (!changed && CheckTimeout()) return;

            var refreshCmd = new AllianceRefreshCmd().IfFinished(cmd => { _cmd = null; });
            // _cmd is set before Execute, so a RefreshAlliance call made meanwhile returns early;
            // IfFinished clears it when the request finishes.
            _cmd = refreshCmd;
            // The stamp is the send time, so the 30 seconds count from the request, not from its
            // reply.
            _allianceRefreshTimeMs = Environment.TickCount;
            refreshCmd.Execute();
        }

        private void InitAlliance()
        {
            // Only UpdateAlliance stamps the time, so a load waits out 30 seconds after the last
            // refresh but not after an earlier load.
            if (CheckTimeout()) return;
            var allianceId = UserAllianceData.AllianceId.Value;
            // Without the alliance's note, no request is sent and _cmd stays null, so a later
            // RefreshAlliance tries again.
            if (!AppModel.AllianceNotes.Contains(allianceId))
                return;
            var getCmd = new GetAllianceCmd(allianceId).IfOk(cmd =>
            {
                var output = ((GetAllianceCmd)cmd).Response.Dto;
                if (output == null)
                {
                    Log.Error("GetAllianceCmd: output is null");
                    return;
                }
                // The note supplies SegmentId, which the reply does not carry.
                var allianceNote = AppModel.AllianceNotes[output.AllianceId];
                if (allianceNote == null)
                {
                    Log.ErrorFormat("GetAllianceCmd: Can't find alliance note [Notes count: {0}]", AppModel.AllianceNotes.Count);
                    return;
                }
                // The new Alliance takes the reply's game data object as it is; the steps below
                // add data that arrives beside it in the reply.
                var alliance = new Alliance
                    {
                        Id = output.AllianceId,
                        Name = output.Name,
                        RatingValue = output.RatingValue,
                        RatingLevelPos = output.RatingLevelPos,
                        SegmentId = allianceNote.SegmentId,
                        GameData = output.AllianceData
                    };
                if (alliance.GameData != null)
                {
                    if (output.KnownAllianceData != null)
                        alliance.GameData.KnownAllianceData = output.KnownAllianceData;
                    if (alliance.GameData.TowerData != null)
                        alliance.GameData.TowerData.TowerUserTroopsStats = output.TowerUnitsStats;
                    if (output.UserTroopsStats != null && alliance.GameData.MembershipData != null && alliance.GameData.MembershipData.Members != null)
                    {
                        // Stats are matched to members by user id. Members absent from a map are
                        // left as they came, and the last-week map may be null.
                        foreach (var member in alliance.GameData.MembershipData.Members)
                        {
                            if (member == null)
                                continue;
                            AllianceUserTroopsStats stats;
                            if (output.UserTroopsStats.TryGetValue(member.UserId, out stats))
                                member.UserTroopsStats = stats;
                            if (output.UserTroopsStatsLastWeek != null && output.UserTroopsStatsLastWeek.TryGetValue(member.UserId, out stats))
                                member.UserTroopsStatsLastWeek = stats;
                        }
                    }
                }
                using (UserEditContext user = AppModel.EditUser())
                {
                    // Inside one edit context: update the Alliance field from the new object
                    // through UpdatableUtils, rebind the sub-wrappers (which raises OnChanged),
                    // then ask for any missing notes.
                    UpdatableUtils.Update(user, ref Alliance, alliance);
                    ((IAllianceWrapper)this).UpdateImpl(alliance);
                    LoadNotes();
                }
                AppModel.Chat.UpdateAllianceRoomId();
            }).IfFinished(cmd => { _cmd = null; });
            _cmd = getCmd;
            getCmd.Execute();
        }

        /// <summary>
        /// Collects the user, alliance and tower ids the alliance refers to that have no note yet,
        /// plus the city's location, and fetches them all in one GetNotesCmd. For example, three
        /// members with one note missing and nothing else unknown sends one user id and two empty
        /// lists.
        /// </summary>
        public void LoadNotes()
        {
            List<long> userIds = GetKnownUserIds().Where(userId => !AppModel.UserNotes.Contains(userId)).ToList();
            List<long> allianceIds = GetKnownAllianceIds().Where(allianceId => !AppModel.AllianceNotes.Contains(allianceId)).ToList();
            List<long> towerIds = Towers.OccupiedTowerIds.Where(towerId => !AppModel.LocationNotes.Contains(towerId)).ToList();
            if (City.Id != null && !AppModel.LocationNotes.Contains(City.Id.Value))
                towerIds.Add(City.Id.Value);
            // The city loads once its note is known (its request goes to the note's segment).
            if (userIds.Count > 0 || allianceIds.Count > 0 || towerIds.Count > 0)
                new GetNotesCmd(userIds, allianceIds, towerIds, true, true, true).IfOk(cmd => City.RefreshCity()).Execute();
            else
                City.RefreshCity();
        }
    }
}
