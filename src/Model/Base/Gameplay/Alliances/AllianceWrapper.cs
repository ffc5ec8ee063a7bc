/*
 * Keeps the current user's alliance model in step with the server. RefreshAlliance compares the
 * loaded Alliance with the alliance id in the user's data, then loads a new alliance, drops the
 * old one or requests a refresh. At most one load or refresh command is pending at a time; it is
 * tracked in _cmd and cleared when it finishes. Separate tick-count stamps stop a repeat load or
 * refresh within 30 seconds of the last one. A successful load builds the Alliance from the
 * response, installs it inside an edit context and fetches notes for the users, alliances and
 * locations it references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Dto;

namespace Assets.Model.Base.Gameplay.Alliances
{
    public class AllianceWrapper : AllianceWrapperReadOnly
    {
        /// <summary>
        /// Throttle window in milliseconds, compared with Environment.TickCount differences in
        /// CheckTimeout.
        /// </summary>
        public const int AllianceRefreshTimeOut = 30*1000;

        /// <summary>
        /// The pending load or refresh command. While it is non-null RefreshAlliance returns at
        /// once, and each command's finish callback sets it back to null.
        /// </summary>
        private volatile IGameCmd _cmd;

        /// <summary>
        /// Tick counts of the last refresh and load requests. They hold int.MaxValue until a
        /// request is sent, so CheckTimeout returns false except on the single tick equal to
        /// int.MaxValue.
        /// </summary>
        private volatile int _allianceRefreshTimeMs = int.MaxValue;
        private volatile int _allianceInitTimeMs = int.MaxValue;

        public AllianceWrapper(User user, UserWrapper wrapper) : base(user, wrapper)
        {
        }

        public void Update(UserEditContext user, AllianceResponseDto dto)
        {
            // Pushed updates are ignored until InitAlliance has loaded an alliance.
            if (Alliance == null)
                return;

            Alliance.GameData.Update(user, dto.AllianceGameData);
            UpdateKnownAllianceData(user, dto.KnownAllianceData);

            // Room ids are recomputed after the data changes, so chat follows the updated
            // alliance.
            AppModel.Chat.UpdateAllianceRoomIds();
        }

        private void UpdateKnownAllianceData(UserEditContext user, KnownAllianceData data)
        {
            if (data == null)
                return;

            // Only a member with the diplomatic-decision right sees pending requests and the
            // non-active states of known alliances.
            var hasAccess = user.Alliance.CurrentMember != null && user.Alliance.CurrentMember.CanMakeDiplomaticDecision;
            var current = Alliance.GameData.KnownAllianceData;
            // With no existing data, the incoming object is stored whole, without the filtering
            // below.
            if (current == null)
            {
                user.Alliance.SetKnownAllianceData(data);
                return;
            }

            // The proposal is copied regardless of rights. For a member without the right,
            // requests become an empty list, not null.
            current.KnownAllianceRequests = hasAccess ? data.KnownAllianceRequests : new List<KnownAllianceRequest>();
            current.Proposal = data.Proposal;

            if (hasAccess)
            {
                current.KnownAlliances = data.KnownAlliances;
            }
            else
            {
                // Keeps only alliances that have an active state and clears their initiating and
                // terminating states; this changes the incoming KnownAlliance objects themselves.
                var alliances = new List<KnownAlliance>();
                foreach (var alliance in data.KnownAlliances)
                {
                    if (alliance.ActiveState == null)
                        continue;

                    alliance.InitiatingState = null;
                    alliance.TerminatingState = null;
                    alliances.Add(alliance);
                }

                current.KnownAlliances = alliances;
            }
        }

        /// <summary>
        /// Each of these typed properties casts the base wrapper to its editable type and throws
        /// InvalidCastException if the base holds a different type.
        /// </summary>
        public new MembershipWrapper Membership
        {
            get { return (MembershipWrapper) base.Membership; }
        }

        public new AlliancePermissionWrapper Permissions
        {
            get { return (AlliancePermissionWrapper)base.Permissions; }
        }

        public new AllianceTowerWrapper Towers
        {
            get { return (AllianceTowerWrapper) base.Towers; }
        }

        public new AllianceMissionWrapper Missions
        {
            get { return (AllianceMissionWrapper) base.Missions; }
        }
        
        public new AllianceChatWrapper Chat
        {
            get { return (AllianceChatWrapper) base.Chat; }
        }

        public new Cities.AllianceCityWrapper City
        {
            get { return (Cities.AllianceCityWrapper)base.City; }
        }

        /// <summary>
        /// These read and write the per-user alliance data, which stays usable while no Alliance is
        /// loaded.
        /// </summary>
        public long? UserAllianceId
        {
            get { return UserAllianceData.AllianceId; }
            set { UserAllianceData.AllianceId = value; }
        }

        public AllianceMemberRankId? UserRankId
        {
            get { return UserAllianceData.RankId; }
            set { UserAllianceData.RankId = value; }
        }

        public int TowerUpdatesToday
        {
            get { return UserAllianceData.TowerUpdatesToday; }
            set { UserAllianceData.TowerUpdatesToday = value; }
        }

        /// <summary>
        /// Unlike the properties above, these go through Alliance, so they need a loaded alliance.
        /// </summary>
        public string Name
        {
            get { return Alliance.Name; }
            set { Alliance.Name = value; }
        }

        public bool DeletionInProgress
        {
            get { return Alliance.GameData.DeletionInProgress; }
            set { Alliance.GameData.DeletionInProgress = value; }
        }

        public DateTime? DeletionTime
        {
            get { return Alliance.GameData.DeletionTime; }
            set { Alliance.GameData.DeletionTime = value; }
        }

        public void AddUserInvitation(UserAllianceInvitation invitation)
        {
            UserAllianceData.Invitations.Add(invitation);
        }

        /// <summary>
        /// Removes every invitation from that alliance, duplicates included; if none matches,
        /// nothing changes.
        /// </summary>
        public void RemoveUserInvitation(long allianceId)
        {
            UserAllianceData.Invitations.RemoveAll((i) => i.AllianceId == allianceId);
        }

        public void AddUserRequest(UserAllianceRequest request)
        {
            UserAllianceData.Requests.Add(request);
        }

        public void RemoveUserRequest(long allianceId)
        {
            UserAllianceData.Requests.RemoveAll((r) => r.AllianceId == allianceId);
        }

        public void SetKnownAllianceData(KnownAllianceData data)
        {
            Alliance.GameData.KnownAllianceData = data;
        }

        public void SetAcademyData(AllianceAcademyData data)
        {
            Alliance.GameData.AcademyData = data;
        }

        public AllianceMessageData Message
        {
            get { return Alliance.GameData.MessageData; }
            set { Alliance.GameData.MessageData = value; }
        }

        /// <summary>
        /// Refreshes alliance and alliance city data.
        /// </summary>
        public void RefreshAlliance()
        {
            // A pending command also skips the city refresh at the end.
            if (_cmd != null)
                return;


            // An id with no loaded alliance starts a load. A loaded alliance with no id is cleared
            // along with the city. A different id replaces the alliance, and a matching id
            // refreshes it. If there is neither an alliance nor an id, only the city is refreshed.
            if (Alliance == null && UserAllianceData.AllianceId != null)
            {
                InitAlliance(UserAllianceData.AllianceId.Value);
            }
            else if (Alliance != null && UserAllianceData.AllianceId == null)
            {
                Alliance = null;
                User.Alliance.City.RemoveCity();
                OnChanged.Enqueue();
            }
            else if (Alliance != null && (Alliance.Id != (UserAllianceData.AllianceId ?? 0) || UserAllianceData.AllianceId == null))
            {
                // The old alliance is cleared before loading. If the load is throttled or fails,
                // the next call takes the first branch.
                Alliance = null;
                InitAlliance(UserAllianceData.AllianceId.Value);
            }
            else if (Alliance != null)
            {
                UpdateAlliance();
            }

            User.Alliance.City.RefreshCity();
        }

        private bool CheckUpdateTimeout()
        {
            return CheckTimeout(_allianceRefreshTimeMs);
        }

        private bool CheckInitTimeout()
        {
            return CheckTimeout(_allianceInitTimeMs);
        }

        private bool CheckTimeout(int refreshTimeMs)
        {
            // int.MinValue counts as no recorded request.
            if (refreshTimeMs != int.MinValue)
            {
                var now = Environment.TickCount;
                // Example: request sent at 1000, now 20000 gives 19000 < 30000, so the check is
                // true and the call is skipped; at 40000 it is false. A now below the stamp, as
                // after TickCount wraps negative, also gives false.
                if (now >= refreshTimeMs && now - refreshTimeMs < AllianceRefreshTimeOut)
                    return true;
            }
            return false;
        }

        private void UpdateAlliance()
        {
            if (CheckUpdateTimeout())
                return;

            var cmd = new AllianceRefreshCmd();
            // _cmd is set before Execute, so a finish callback that runs during Execute clears it
            // afterwards rather than being overwritten.
            _cmd = cmd.IfFinished(_ => _cmd = null);
            // The stamp is taken for every attempt, so even a failed refresh waits out the window.
            _allianceRefreshTimeMs = Environment.TickCount;
            cmd.Execute();
        }

        private void InitAlliance(long allianceId)
        {
            if (CheckInitTimeout())
                return;

            // The note supplies the segment id used for the request and the new Alliance. Without
            // a note, no request is sent and no stamp is recorded, so the next call tries again.
            var note = AppModel.AllianceNotes[allianceId];
            if (note == null)
                return;

            var request = new GetAllianceCmd(note);
            _cmd = request
                .IfOk((cmd) =>
                {
                    GetAllianceCmd c = (GetAllianceCmd)cmd;
                    GetAllianceCmd.Output output = c.Response.Dto;
                    if (output == null)
                    {
                        Log.Error("GetAllianceCmd: output is null");
                        return;
                    }

                    var newAlliance = new Alliance
                                      {
                                          Id = output.AllianceId,
                                          Name = output.Name,
                                          RatingValue = output.RatingValue,
                                          RatingLevelPos = output.RatingLevelPos,
                                          SegmentId = c.Note.SegmentId,
                                          GameData = output.AllianceData
                                      };

                    // The response carries some data apart from the alliance data, and it is
                    // merged in here.
                    var data = newAlliance.GameData;
                    if (data != null)
                    {
                        if (output.KnownAllianceData != null)
                            data.KnownAllianceData = output.KnownAllianceData;

                        if (data.TowerData != null )
                        {
                            // TowerUnitsStats is assigned even when it is null.
                            data.TowerData.TowerUserTroopsStats = output.TowerUnitsStats;
                        }

                        if (output.UserTroopsStats != null && data.MembershipData != null && data.MembershipData.Members != null)
                        {
                            // The stats dictionaries are keyed by user id. Members missing from
                            // them keep the values already in the deserialized data.
                            foreach (var member in data.MembershipData.Members)
                            {
                                if (member == null)
                                    continue;
                                AllianceUserTroopsStats stats;
                                if (output.UserTroopsStats.TryGetValue(member.UserId, out stats))
                                {
                                    member.UserTroopsStats = stats;
                                }
                                if (output.UserTroopsStatsLastWeek != null)
                                {
                                    if(output.UserTroopsStatsLastWeek.TryGetValue(member.UserId, out stats))
                                        member.UserTroopsStatsLastWeek = stats;
                                }
                            }
                        }
                    }

                    // The alliance is installed and notes are loaded within one edit context. Chat
                    // room ids are updated only after that context is disposed.
                    using (var user = AppModel.EditUser())
                    {
                        UpdatableUtils.Update(user, ref Alliance, newAlliance);
                        
                        //Bridge to UserWrapper methods
                        ((IAllianceWrapper)this).InitImpl(newAlliance);
                        
                        //Load notes
                        LoadNotes();
                    }

                    //Update alliance chat
                    AppModel.Chat.UpdateAllianceRoomIds();
                })
                .IfFinished(_ => _cmd = null);
            // Stamped before Execute, so calls made while this request is pending are throttled as
            // well as blocked by _cmd.
            _allianceInitTimeMs = Environment.TickCount;
            request.Execute();
        }

        public void LoadNotes()
        {
            //Get notes array
            var users = GetKnownUserIds().Where(userId => !AppModel.UserNotes.Contains(userId)).ToList();
            // Only ids without a cached note are requested.
            var alliances = GetKnownAllianceIds().Where(allianceId => !AppModel.AllianceNotes.Contains(allianceId)).ToList();
            var cities = new List<long>();
            // Location ids combine the alliance city and the occupied towers. For example, city 5
            // with towers 7 and 9, where 7 is already cached, gives locations 5 and 9.
            var occupiedTowerIds = Towers.OccupiedTowerIds;

            var cityId = City.Id;
            if (cityId != null)
                cities.Add(cityId.Value);

            if (occupiedTowerIds != null)
                cities.AddRange(occupiedTowerIds);

            // locations is null rather than an empty list when there is no city and no tower.
            var locations = cities.Count > 0 ? cities.Where(locationId => !AppModel.LocationNotes.Contains(locationId)).ToList() : null;

            // One GetNotesCmd covers all three kinds of note and is sent only when at least one id
            // lacks a note.
            if (users.Count > 0 || alliances.Count > 0 || (locations != null && locations.Count > 0))
            {
                new GetNotesCmd(users, alliances, locations, true, true, true).Execute();
            }
        }
    }
}
