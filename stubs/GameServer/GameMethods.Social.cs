// A stand-in for the game's server: the social methods (profile, notes, alliances, mail, chat, ratings).
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Alliances.Cities.Commands;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Alliances;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.AutoRefresh;
using Assets.Model.Gameplay.Chat;
using Assets.Model.Gameplay.Chat.Data;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Ratings;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer.Dto;
using Assets.Serialization.Json2;
using TrySetSectorNameCmd = Assets.Model.Base.Gameplay.SectorScene.TrySetSectorNameCmd;
using Void = Assets.Model.Network.GameServer.Void;

namespace GameServerStub
{
    /// <summary>
    /// The other users are notes only; the alliances, chat rooms and ratings are the stand-in's
    /// own copies of its data file, changed by the user's commands. Ratings are the data file's
    /// points for every period (no battles are fought); the user has none.
    /// </summary>
    public sealed partial class GameMethods
    {
        private const string RadioRoomPrefix = "m.";
        private const string AllianceRoomPrefix = "a.";
        private const long ChatSessionId = 1;

        private List<UserNote> _otherUsers;
        private List<StandInAlliance> _alliances;
        private Dictionary<string, List<ChatMessage>> _chatRooms;
        private long _lastChatMessageId;

        /// <summary>
        /// An alliance as the stand-in holds it now (null for an unknown id).
        /// </summary>
        public AllianceGameData AllianceGameData(long allianceId)
        {
            var alliance = HeldAlliance(allianceId);
            return alliance == null ? null : alliance.Data;
        }

        partial void RegisterSocial()
        {
            _otherUsers = Copy(_data.OtherUsers) ?? new List<UserNote>();
            // Their sectors are the map's (the same notes), beside the map's free portals.
            Places.UserNotes.AddRange(_otherUsers);
            _alliances = Copy(_data.Alliances) ?? new List<StandInAlliance>();
            // Their cities stand on the map beside its places.
            Places.LocationNotes.AddRange(_alliances.Where(a => a.CityNote != null).Select(a => a.CityNote));
            _chatRooms = Copy(_data.ChatRooms) ?? new Dictionary<string, List<ChatMessage>>();
            _lastChatMessageId = _chatRooms.Values.SelectMany(room => room).Select(m => m.Id).DefaultIfEmpty().Max();

            // The user's own alliance and the alliances that invited it are known from the start.
            _signInParts.Add(result => result.AllianceNotes.AddRange(_alliances
                .Where(a => a.Id == _user.GameData.AllianceData.AllianceId
                    || (_user.GameData.AllianceData.Invitations ?? new List<UserAllianceInvitation>()).Any(i => i.AllianceId == a.Id))
                .Select(a => a.Note)));
            _refreshParts.Add(RefreshChat);

            // Profile: the built client renames through the try-form, which may find the name taken.
            UserCommand<TrySetSectorNameCmd.Input, TrySetSectorNameCmd.Output>("TrySetSectorNameForItem", (user, input) =>
            {
                var taken = _otherUsers.Any(n => string.Equals(n.SectorName, input.Name, StringComparison.OrdinalIgnoreCase));
                if (taken)
                    return new TrySetSectorNameCmd.Output
                    {
                        Taken = true,
                        AlternativeNames = new[] { 1, 2, 3 }.Select(i => input.Name.Substring(0, Math.Min(input.Name.Length, 14)) + i).ToArray()
                    };
                SpendItem(user, BlackMarketItemId.ItemRenameSector, input.BuyBlackMarketItem);
                user.Sector.Name = input.Name;
                return new TrySetSectorNameCmd.Output();
            });
            GameCommand<Assets.Model.Gameplay.Users.Notes.UserGetNotesCmd.Input, Assets.Model.Gameplay.Users.Notes.UserGetNotesCmd.Output>("GetUserNotes", input =>
                new Assets.Model.Gameplay.Users.Notes.UserGetNotesCmd.Output
                {
                    Notes = AllUserNotes().Where(n => (input.UserIds != null && input.UserIds.Contains(n.Id))
                        || (input.UserSocialIds != null && input.UserSocialIds.Contains(n.SocialId))).ToList()
                });
            GameCommand<GetNotesCmd.Input, GetNotesCmd.Output>("UserNoteManager.GetNotes", input => new GetNotesCmd.Output
            {
                UserNotes = AllUserNotes().Where(n => input.UserIds != null && input.UserIds.Contains(n.Id)).ToList(),
                AllianceNotes = _alliances.Where(a => input.AllianceIds != null && input.AllianceIds.Contains(a.Id)).Select(a => a.Note).ToList(),
                LocationNotes = Places.LocationNotes.Where(n => input.LocationIds != null && input.LocationIds.Contains(n.Id)).ToList()
            });
            GameCommand<List<long>, List<AllianceNote>>("GetAllianceNotes", ids =>
                _alliances.Where(a => ids != null && ids.Contains(a.Id)).Select(a => a.Note).ToList());

            RegisterAlliances();
            RegisterMailAndChat();
            RegisterRatings();
        }

        private void RegisterAlliances()
        {
            UserCommand<CreateAllianceCmd.Input, CreateAllianceCmd.Output>("CreateAlliance", (user, input) =>
            {
                var allianceData = _data.Static.AllianceData;
                if (user.AllianceData.AllianceId != null)
                    throw new ServerFault(ErrorCode.Alliance_UserAlreadyInAlliance, "User is already in alliance");
                if (_alliances.Any(a => string.Equals(a.Note.Name, input.Name.Trim(), StringComparison.OrdinalIgnoreCase)))
                    throw new ServerFault(ErrorCode.Alliance_NameAlreadyTaken, "Alliance name is taken");
                Pay(user, Resources.FromGoldMoney(allianceData.AllianceCreationGoldMoneyPrice));

                var alliance = NewAlliance(user, input);
                _alliances.Add(alliance);
                _chatRooms[AllianceRoomPrefix + alliance.Id] = new List<ChatMessage>();
                Join(user, alliance, AllianceMemberRankId.Leader);
                return new CreateAllianceCmd.Output { AllianceId = alliance.Id, AllianceNote = alliance.Note };
            });
            GameCommand<long, GetAllianceCmd.Output>("GetAlliance", id =>
            {
                var alliance = FindAlliance(id);
                return new GetAllianceCmd.Output
                {
                    AllianceId = alliance.Id,
                    Name = alliance.Note.Name,
                    AllianceData = alliance.Data,
                    UserNotes = MemberNotes(alliance),
                    RatingLevelPos = Place(RatingType.AllianceLevel, alliance.Id) - 1,
                    RatingValue = Points(RatingType.AllianceLevel, alliance.Id)
                };
            });
            GameCommand<long, AllianceVisitCmd.Output>("VisitAlliance", id =>
            {
                var alliance = FindAlliance(id);
                return new AllianceVisitCmd.Output
                {
                    AllianceId = alliance.Id,
                    Name = alliance.Note.Name,
                    GameData = alliance.Data,
                    KnownAlliances = alliance.Data.KnownAllianceData.KnownAlliances,
                    RatingLevelPos = Place(RatingType.AllianceLevel, alliance.Id) - 1,
                    RatingValue = Points(RatingType.AllianceLevel, alliance.Id)
                };
            });
            // The alliance's city; none when the client knows its revision (it keeps what it has).
            GameCommand<GetAllianceCityCmd.Input, Assets.Model.Gameplay.Locations.Location>("GetAllianceCity", input =>
            {
                var city = FindAlliance(input.AllianceId).City;
                return city != null && city.GameData.Revision != input.KnownRevision ? city : null;
            });
            GameCommand<FindAppropriateAlliancesCmd.Input, FindAppropriateAlliancesCmd.Output>("Alliance.FindAppropriateAlliances", input =>
            {
                var found = _alliances.Where(a => a.Data.MembershipData.NewMembersEnabled
                        && a.Data.MembershipData.Members.Count < a.Data.MembershipData.MembersLimit
                        && input.UserLevel >= (a.Data.MembershipData.RequiredMemberLevel ?? 0)
                        && (input.AllianceLanguage == AllianceLanguage.None || a.Data.MembershipData.Language == input.AllianceLanguage))
                    .Skip(input.FromPosition).Take(input.Count).ToList();
                return new FindAppropriateAlliancesCmd.Output
                {
                    AllianceNotes = found.Select(a => a.Note).ToList(),
                    AllianceSearchItems = found.Select(a => new FindAppropriateAlliancesCmd.AllianceSearchItem
                    {
                        AllianceId = a.Id,
                        SegmentId = a.Note.SegmentId,
                        VacanciesCount = a.Data.MembershipData.MembersLimit - a.Data.MembershipData.Members.Count,
                        NewMembersEnabled = true,
                        Language = a.Data.MembershipData.Language,
                        RatingPosition = Place(RatingType.AllianceLevel, a.Id),
                        RequiredMemberLevel = a.Data.MembershipData.RequiredMemberLevel ?? 0
                    }).ToList()
                };
            });
            // An alliance open to new members takes the user at once; any other keeps the request.
            GameCommand<AddAllianceRequestCmd.Input, AddAllianceRequestCmd.Output>("Alliance.AddRequest", input =>
            {
                var user = _user.GameData;
                if (user.AllianceData.AllianceId != null)
                    throw new ServerFault(ErrorCode.Alliance_UserAlreadyInAlliance, "User is already in alliance");
                var alliance = FindAlliance(input.AllianceId);
                var membership = alliance.Data.MembershipData;
                if (membership.NewMembersEnabled && membership.Members.Count < membership.MembersLimit
                    && user.Account.Level >= (membership.RequiredMemberLevel ?? 0))
                    return new AddAllianceRequestCmd.Output { AllianceMember = Join(user, alliance, AllianceMemberRankId.Recruit) };

                var request = new UserAllianceRequest { AllianceId = alliance.Id, Date = DateTime.UtcNow };
                user.AllianceData.Requests.Add(request);
                (membership.RequestsReceived ?? (membership.RequestsReceived = new List<AllianceRequest>()))
                    .Add(new AllianceRequest { UserId = _user.Id, Date = request.Date });
                return new AddAllianceRequestCmd.Output { AllianceRequest = request };
            });
            // The client only clears its notification: the membership comes with the whole user.
            UserCommand<long, Void>("Alliance.AcceptInvitation", (user, allianceId) =>
            {
                if (user.AllianceData.AllianceId != null)
                    throw new ServerFault(ErrorCode.Alliance_UserAlreadyInAlliance, "User is already in alliance");
                if (!user.AllianceData.Invitations.Any(i => i.AllianceId == allianceId))
                    throw new ServerFault(ErrorCode.Alliance_InvitationNotFound, "Alliance invitation not found");
                var alliance = FindAlliance(allianceId);
                user.AllianceData.Invitations.RemoveAll(i => i.AllianceId == allianceId);
                if (alliance.Data.MembershipData.InvitationsSent != null)
                    alliance.Data.MembershipData.InvitationsSent.RemoveAll(i => i.UserId == _user.Id);
                Join(user, alliance, AllianceMemberRankId.Recruit);
                return null;
            }, true);

            AllianceCommand<Void, Void>("Alliance.Refresh", (alliance, input) => null);
            AllianceCommand<UpdateAllianceSettingsCmd.Input, Void>("Alliance.UpdateSettings", (alliance, input) =>
            {
                RequireRank(alliance, AllianceMemberRankId.Leader);
                var appearance = alliance.Data.AppearanceData;
                var membership = alliance.Data.MembershipData;
                if (input.Description != null) appearance.Description = input.Description;
                if (input.ExtendedDescription != null) appearance.ExtendedDescription = input.ExtendedDescription;
                if (input.RequiredMemberLevel != null) membership.RequiredMemberLevel = alliance.Note.RequiredMemberLevel = input.RequiredMemberLevel;
                if (input.Language != null) membership.Language = alliance.Note.Language = input.Language.Value;
                if (input.AcademyData != null) alliance.Data.AcademyData = alliance.Note.AcademyData = input.AcademyData;
                membership.NewMembersEnabled = input.NewMembersEnabled;
                return null;
            });
            AllianceCommand<SaveAlliancePermissionsCmd.Input, Void>("Alliance.SavePermissions", (alliance, input) =>
            {
                RequireRank(alliance, AllianceMemberRankId.Leader);
                alliance.Data.PermissionData.PermissionByRank = input.PermissionByRank;
                return null;
            });
            // A broadcast reaches the members' mail (here only the user's) and counts against the
            // sender's daily limit.
            AllianceCommand<SendAllianceMessageCmd.Input, SendAllianceMessageCmd.Output>("Alliance.SendMessage", (alliance, input) =>
            {
                var rank = RequireRank(alliance, AllianceMemberRankId.Deputy);
                var limits = _data.Static.AllianceData;
                var now = DateTime.UtcNow;
                var sent = alliance.Data.MessageData ?? (alliance.Data.MessageData = new AllianceMessageData { MessageSentDate = now });
                if (sent.MessageSentDate.Date != now.Date)
                    sent = alliance.Data.MessageData = new AllianceMessageData { MessageSentDate = now };
                if (rank == AllianceMemberRankId.Leader && sent.LeaderDailyMessagesSent >= limits.LeaderMessagesDailyLimit)
                    throw new ServerFault(ErrorCode.Message_AllianceLeaderMessagesDailyLimitReached, "Leader messages daily limit reached");
                if (rank != AllianceMemberRankId.Leader && sent.DeputiesDailyMessagesSent >= limits.DeputyMessagesDailyLimit)
                    throw new ServerFault(ErrorCode.Message_AllianceDeputiesMessagesDailyLimitReached, "Deputies messages daily limit reached");
                if (rank == AllianceMemberRankId.Leader) sent.LeaderDailyMessagesSent++;
                else sent.DeputiesDailyMessagesSent++;

                AddMessage(_user.GameData, new MessageBody
                {
                    TypeId = MessageTypeId.AllianceGlobalMessage, Time = now, Text = input.Text,
                    UserIdFrom = _user.Id, AllianceId = alliance.Id, AllianceRankId = rank
                });
                _revision++;
                return new SendAllianceMessageCmd.Output
                {
                    LeaderDailyMessagesSent = sent.LeaderDailyMessagesSent,
                    DeputiesDailyMessagesSent = sent.DeputiesDailyMessagesSent
                };
            });
            AllianceCommand<SetUserAllianceMissionStateCmd.Input, Void>("Alliance.SetUserMissionState", (alliance, input) =>
            {
                var missions = _user.GameData.AllianceData.Missions;
                if (missions != null)
                    missions.RemoveAll(m => m.AllianceId == input.AllianceId && m.Id == input.MissionId);
                return null;
            });
        }

        private void RegisterMailAndChat()
        {
            UserCommand<Message, long>("Messages.Send", (user, message) =>
            {
                if (message.Body.UserIdTo == null || !_otherUsers.Any(n => n.Id == message.Body.UserIdTo))
                    throw new ServerFault(ErrorCode.Generic_ObjectNotFound, "No user " + message.Body.UserIdTo);
                return AddMessage(user, message.Body);
            });
            UserCommand<long, long>("Messages.BlackListAdd", (user, userId) =>
            {
                if (!_otherUsers.Any(n => n.Id == userId))
                    throw new ServerFault(ErrorCode.Generic_ObjectNotFound, "No user " + userId);
                if (!user.MessageData.BlackList.Contains(userId))
                    user.MessageData.BlackList.Add(userId);
                return userId;
            });
            UserCommand<long, long>("Messages.BlackListRemove", (user, userId) =>
            {
                user.MessageData.BlackList.Remove(userId);
                return userId;
            });
            GameCommand<ChatSendMessageCmd.Input, Void>("ChatSendMessage", input =>
            {
                List<ChatMessage> room;
                if (input.RoomId != RadioRoomId && input.RoomId != AllianceRoomId || !_chatRooms.TryGetValue(input.RoomId, out room))
                    throw new ServerFault(ErrorCode.Generic_ObjectNotFound, "No chat room " + input.RoomId);
                room.Add(new ChatMessage
                {
                    Id = ++_lastChatMessageId,
                    Time = DateTime.UtcNow,
                    UserId = _user.Id,
                    UserName = _user.GameData.Sector.Name,
                    Text = input.Message
                });
                return null;
            });
        }

        private void RegisterRatings()
        {
            GameCommand<GetRatingTopCmd.Input, GetRatingTopCmd.Output>("Rating.GetTop", input =>
            {
                // Move 0 starts at the top; a later page starts after the entity the client names.
                var ranked = Ranked(input.RatingType);
                int start = input.Move == 0 ? 0 : ranked.FindIndex(item => item.EntityId == input.EntityId) + 1;
                var items = ranked.Skip(start).Take(input.Count).ToList();
                var ids = items.Select(item => item.EntityId).ToList();
                bool ofAlliances = input.RatingType >= RatingType.AllianceLevel;
                var users = ofAlliances ? new List<UserNote>() : AllUserNotes().Where(n => ids.Contains(n.Id)).ToList();
                var alliances = ofAlliances ? _alliances.Where(a => ids.Contains(a.Id)).ToList() : new List<StandInAlliance>();
                return new GetRatingTopCmd.Output
                {
                    TopItems = items,
                    UserNotes = users,
                    UserAlliances = _alliances.Where(a => users.Any(n => n.AllianceId == a.Id)).Select(a => a.Note).ToList(),
                    AllianceNotes = alliances.Select(a => a.Note).ToList(),
                    AllianceOwners = AllUserNotes().Where(n => alliances.Any(a => a.Note.OwnerUserId == n.Id)).ToList()
                };
            });
            GameCommand<long, UserRatingsOutput>("Rating.GetUserRatingsWithPosition", UserRatingsOf);
        }

        #region Alliances

        /// <summary>
        /// A command on the user's alliance: AllianceRequestDto&lt;TIn&gt; in, AllianceResponseDto
        /// &lt;TOut&gt; out. The client that knew the alliance's revision keeps its own copy of the
        /// change (both move the revision on); any other, or any for a change the client makes no
        /// copy of (full), gets the whole alliance.
        /// </summary>
        private void AllianceCommand<TIn, TOut>(string method, Func<StandInAlliance, TIn, TOut> edit, bool full = false)
        {
            _commands.Add(method, json =>
            {
                var request = Json2.DeserializeStr<AllianceRequestDto<TIn>>(json);
                var alliance = FindAlliance(request.AllianceId);
                if (_user.GameData.AllianceData.AllianceId != alliance.Id)
                    throw new ServerFault(ErrorCode.Alliance_UserIsNotAllianceMember, "User is not a member of alliance " + alliance.Id);
                bool inSync = request.KnownAllianceRevision == alliance.Data.Revision;
                var response = new AllianceResponseDto<TOut> { Value = edit(alliance, request.Value) };
                alliance.Data.Revision++;
                alliance.Note.Revision = alliance.Data.Revision;
                response.RefreshTimeoutMs = RefreshTimeoutMs;
                response.RefreshUserNoteTimeoutMs = RefreshUserNoteTimeoutMs;
                if (!inSync || full)
                {
                    response.Name = alliance.Note.Name;
                    response.AllianceGameData = alliance.Data;
                }
                return Json2.SerializeStr(response);
            });
        }

        private StandInAlliance FindAlliance(long id)
        {
            var alliance = _alliances.FirstOrDefault(a => a.Id == id);
            if (alliance == null)
                throw new ServerFault(ErrorCode.Alliance_NotFound, "No alliance " + id);
            return alliance;
        }

        /// <summary>
        /// The user's rank in the alliance; a rank below the one asked for is refused.
        /// </summary>
        private AllianceMemberRankId RequireRank(StandInAlliance alliance, AllianceMemberRankId lowest)
        {
            var member = alliance.Data.MembershipData.Members.First(m => m.UserId == _user.Id);
            if (member.RankId > lowest)
                throw new ServerFault(ErrorCode.Alliance_LowMemberRank, "Rank " + member.RankId + " may not do this");
            return member.RankId;
        }

        private AllianceMember Join(UserGameData user, StandInAlliance alliance, AllianceMemberRankId rank)
        {
            var now = DateTime.UtcNow;
            var member = new AllianceMember { UserId = _user.Id, RankId = rank, JoinDate = now, LastVisitDate = now, MapPos = user.MapPos };
            alliance.Data.MembershipData.Members.Add(member);
            alliance.Note.MembersCount = alliance.Data.MembershipData.Members.Count;
            alliance.Data.Revision++;
            user.AllianceData.AllianceId = alliance.Id;
            user.AllianceData.RankId = rank;
            user.AllianceData.JoinDate = now;
            user.AllianceData.Requests.Clear();
            return member;
        }

        /// <summary>
        /// A new alliance of one leader, with the static data's sizes and permissions.
        /// </summary>
        private StandInAlliance NewAlliance(UserGameData user, CreateAllianceCmd.Input input)
        {
            var statics = _data.Static.AllianceData;
            long id = _alliances.Select(a => a.Id).DefaultIfEmpty().Max() + 1;
            var now = DateTime.UtcNow;
            return new StandInAlliance
            {
                Id = id,
                Note = new AllianceNote
                {
                    Id = id, OwnerUserId = _user.Id, Name = input.Name.Trim(), ShortName = input.ShortName.Trim(), Logo = input.Flag,
                    MembersLimit = statics.DefaultAllianceSize, Language = AllianceLanguage.English, AllianceLanguage = AllianceLanguage.English,
                    RequiredMemberLevel = statics.MinimumMemberLevel, CreationTime = now, AcademyData = new AllianceAcademyData()
                },
                Data = new AllianceGameData
                {
                    CreationTime = now,
                    AppearanceData = new AllianceAppearanceData { ShortName = input.ShortName.Trim(), Logo = input.Flag },
                    MembershipData = new AllianceMembershipData
                    {
                        Members = new List<AllianceMember>(), MembersLimit = statics.DefaultAllianceSize, NewMembersEnabled = true,
                        RequiredMemberLevel = statics.MinimumMemberLevel, Language = AllianceLanguage.English,
                        RequestsReceived = new List<AllianceRequest>(), InvitationsSent = new List<AllianceInvitation>()
                    },
                    KnownAllianceData = new KnownAllianceData { KnownAlliances = new List<KnownAlliance>(), KnownAllianceRequests = new List<KnownAllianceRequest>() },
                    TowerData = new AllianceTowerData { OccupiedTowerIds = new List<long>() },
                    AchievementData = new AllianceAchievementData { Achievements = new List<AllianceAchievement>() },
                    AcademyData = new AllianceAcademyData(),
                    PermissionData = new AlliancePermissionData { PermissionByRank = new Dictionary<AllianceMemberRankId, AlliancePermissionType>(statics.PermissionByRank) },
                    AllianceCityData = new Assets.Model.Base.Gameplay.Alliances.Cities.Data.AllianceCityData(),
                    Missions = new List<Assets.Model.Base.Gameplay.Alliances.Data.AllianceMission>()
                }
            };
        }

        private List<UserNote> MemberNotes(StandInAlliance alliance)
        {
            var ids = AllianceWrapperReadOnly.GetKnownUserIds(alliance.Data);
            return AllUserNotes().Where(n => ids.Contains(n.Id)).ToList();
        }

        #endregion

        #region Notes, mail and chat

        /// <summary>
        /// The other users and the user itself, as every player sees them.
        /// </summary>
        private IEnumerable<UserNote> AllUserNotes()
        {
            return _otherUsers.Concat(AccountUsers().Select(user => new UserNote(user, 0)));
        }

        private void MarkFavoriteUser(FavoriteUser favorite)
        {
            var known = _user.GameData.KnownUsersData;
            var favorites = known.FavoriteUsers ?? (known.FavoriteUsers = new List<FavoriteUser>());
            favorites.RemoveAll(f => f.UserId == favorite.UserId);
            if (favorite.TypeId != FavoriteUserTypeId.Removed)
                favorites.Add(favorite);
        }

        /// <summary>
        /// Puts a message in the user's mail with the next message id, as the client numbers the
        /// copy it keeps.
        /// </summary>
        private long AddMessage(UserGameData user, MessageBody body)
        {
            var data = user.MessageData;
            long id = data.NextMesssageId;
            data.Messages.Add(new Message { Header = new MessageHeader { Id = id, Revision = _revision }, Body = body });
            data.NextMesssageId++;
            return id;
        }

        private string RadioRoomId
        {
            get { return RadioRoomPrefix + (_user.Id / ChatUsersPerRadioRoom + 1); }
        }

        private string AllianceRoomId
        {
            get
            {
                var allianceId = _user.GameData.AllianceData.AllianceId;
                return allianceId == null ? null : AllianceRoomPrefix + allianceId.Value;
            }
        }

        /// <summary>
        /// The rooms the client asks for, with the messages newer than the last one it knows (all
        /// of them in a new session).
        /// </summary>
        private void RefreshChat(AutoRefreshRequestDto request, AutoRefreshResponseDto response)
        {
            var asked = request.ChatRefresh;
            if (asked == null)
                return;
            long known = asked.SessionId == ChatSessionId ? asked.KnownMessageId : 0;
            response.ChatRefresh = new ChatRefreshResponse
            {
                SessionId = ChatSessionId,
                KnownMessageId = _lastChatMessageId,
                RoomUpdates = (asked.RoomIds ?? new List<string>())
                    .Where(id => (id == RadioRoomId || id == AllianceRoomId) && _chatRooms.ContainsKey(id))
                    .Select(id => new ChatRoom { RoomId = id, Messages = _chatRooms[id].Where(m => m.Id > known).ToList() })
                    .Where(room => known == 0 || room.Messages.Count > 0)
                    .ToList()
            };
        }

        #endregion

        #region Ratings

        /// <summary>
        /// The entities of a rating type, best first (ties by id): the users (the user with no
        /// points) or the alliances, with the data file's points.
        /// </summary>
        private List<RatingItem> Ranked(RatingType type)
        {
            var ids = type >= RatingType.AllianceLevel
                ? _alliances.Select(a => a.Id)
                : _otherUsers.Select(n => n.Id).Concat(AccountUsers().Select(user => user.Id));
            return ids.Select(id => new RatingItem { EntityId = id, Points = Points(type, id) })
                .OrderByDescending(item => item.Points).ThenBy(item => item.EntityId).ToList();
        }

        private long Points(RatingType type, long id)
        {
            Dictionary<string, long> points;
            long value;
            return _data.RatingPoints != null && _data.RatingPoints.TryGetValue(((int)type).ToString(), out points)
                && points.TryGetValue(id.ToString(), out value) ? value : 0;
        }

        /// <summary>
        /// The place counted from 1 (an alliance's rating position is sent counted from 0).
        /// </summary>
        private int Place(RatingType type, long id)
        {
            return Ranked(type).FindIndex(item => item.EntityId == id) + 1;
        }

        private UserRatingsOutput UserRatingsOf(long userId)
        {
            return new UserRatingsOutput
            {
                AttackerRating = UserRating(RatingType.UserAttacker, userId),
                DefenderRating = UserRating(RatingType.UserDefender, userId),
                RobberRating = UserRating(RatingType.UserRobber, userId),
                RaidsRating = UserRating(RatingType.UserRaids, userId)
            };
        }

        private UserRating UserRating(RatingType type, long userId)
        {
            long points = Points(type, userId);
            int place = Place(type, userId);
            return new UserRating
            {
                AllTimePoints = points, AllTimePlace = place,
                ThisWeekPoints = points, ThisWeekPlace = place,
                LastWeekPoints = points, LastWeekPlace = place
            };
        }

        #endregion

        /// <summary>
        /// A deep copy through the wire format, so the data file's template is never changed.
        /// </summary>
        private static T Copy<T>(T value) where T : class
        {
            return value == null ? null : Json2.DeserializeStr<T>(Json2.SerializeStr(value));
        }
    }
}
