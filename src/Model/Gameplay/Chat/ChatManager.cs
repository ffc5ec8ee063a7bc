/*
 * Keeps the client's copy of chat rooms in step with the server's auto-refresh cycle. Init must
 * run first so the room ids and size limits are set. AutorefreshStarting writes the session id,
 * last known message id and wanted rooms into the outgoing request. AutorefreshSucceed censors and
 * filters each room update from the reply, merges administrative messages from the admin room into
 * the radio and alliance rooms by time, and trims rooms to the size limit. It then loads any
 * missing user notes before raising OnChatUpdated. The rooms dictionary is shared state locked on
 * itself, while ban infos use a separate lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Model.Base.Gameplay.Chat;
using Assets.Model.Common.Events;
using Assets.Model.Common.Localization;
using Assets.Model.Common.ProfanityFilter;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.AutoRefresh;
using Assets.Model.Gameplay.Chat.Data;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Static;

namespace Assets.Model.Gameplay.Chat
{
    public class ChatManager
    {
        /// <summary>
        /// Room ids are built from these prefixes; the admin room id is the bare name, with no
        /// number after it.
        /// </summary>
        private const string RadioRoomPrefix = "m.";
        private const string AllianceRoomPrefix = "a.";
        private const string RegionalRoomPrefix = "r.";
        private const string AdminRoomName = "n";

        private long _userId;

        /// <summary>
        /// Server chat session; when a reply carries a different one, the client discards all
        /// stored rooms.
        /// </summary>
        private long _sessionId;

        /// <summary>
        /// Last known message id from the server, sent back on the next refresh request.
        /// </summary>
        private long _knownMessageId;

        /// <summary>
        /// Rooms keyed by room id; every access locks on the dictionary itself.
        /// </summary>
        private readonly Dictionary<string, ChatRoom> _rooms = new Dictionary<string, ChatRoom>();

        public static readonly TimeSpan BanInfoTimeout = TimeSpan.FromMinutes(1);

        private readonly object _syncObject = new object();
        /// <summary>
        /// Ban info per room id, compared without regard to case and guarded by _syncObject rather
        /// than the rooms lock.
        /// </summary>
        private readonly Dictionary<string, BanRoomInfo> _roomBanInfos = new Dictionary<string, BanRoomInfo>(StringComparer.OrdinalIgnoreCase);

        public EventNoExcept OnChatUpdated = new EventNoExcept(null);

        public bool Inited { get; private set; }

        public int UsersPerRadioRoom { get; private set; }

        public int MaxMessagesPerRoom { get; private set; }

        public string RadioRoomId { get; private set; }

        public string AllianceRoomId { get; private set; }

        public string AdminRoomId { get { return AdminRoomName; } }

        public ChatRoom RadioRoom { get { return GetRoom(RadioRoomId); } }

        public ChatRoom AllianceRoom { get { return GetRoom(AllianceRoomId); } }

        public ChatRoom AdminRoom { get { return GetRoom(AdminRoomId); } }

        /// <summary>
        /// Count left by the last refresh of an existing room; 0 when the room is missing, as when
        /// the user has no alliance.
        /// </summary>
        public int RadioRoomNewMessagesCount
        {
            get { return GetRoomMessagesCount(RadioRoom); }
        }

        public int AllianceRoomNewMessagesCount
        {
            get { return GetRoomMessagesCount(AllianceRoom); }
        }

        /// <summary>
        /// Runs once; later calls are ignored even with different arguments, so the sizes and the
        /// radio room id stay fixed afterwards.
        /// </summary>
        public void Init(int usersPerRadioRoom, int maxMessagesPerRoom, long userId)
        {
            if (Inited)
                return;

            UsersPerRadioRoom = usersPerRadioRoom;
            MaxMessagesPerRoom = maxMessagesPerRoom;
            _userId = userId;
            // Integer division buckets users into radio rooms numbered from 1: with 1000 users per
            // room, user 12345 gets 12345 / 1000 + 1 = 13, so "m.13".
            RadioRoomId = RadioRoomPrefix + (_userId / UsersPerRadioRoom + 1);
            UpdateAllianceRoomId();
            lock (_rooms)
            {
                // Starts with no rooms; the first successful refresh fills them.
                _rooms.Clear();
            }

            Inited = true;
        }

        /// <summary>
        /// Returns null for a null or empty id, which is how the alliance room reads as absent when
        /// the user has none.
        /// </summary>
        public ChatRoom GetRoom(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            lock (_rooms)
            {
                ChatRoom res;
                return _rooms.TryGetValue(id, out res) ? res : null;
            }
        }

        public void UpdateAllianceRoomId()
        {
            using (var u = AppModel.ReadUser())
            {
                // An invited user gets no room; a ranked member of alliance 42 gets "a.42". Call
                // again when membership changes, or refreshes keep asking for the old room.
                var hasAlliance = u.Alliance.UserAllianceId.HasValue &&
                                  (u.Alliance.UserRankId.HasValue && u.Alliance.UserRankId != AllianceMemberRankId.Invited);

                AllianceRoomId = !hasAlliance ? null : AllianceRoomPrefix + u.Alliance.UserAllianceId.Value;
            }
        }

        public void AutorefreshStarting(AutoRefreshRequestDto request)
        {
            // Adds to the request's RoomIds rather than replacing the list.
            var rq = request.ChatRefresh;

            rq.SessionId = _sessionId;
            rq.KnownMessageId = _knownMessageId;
            rq.RoomIds.Add(RadioRoomId);
            rq.RoomIds.Add(AdminRoomId);

            // Read once into a local so the empty check and the add see the same value.
            var allianceRoomId = AllianceRoomId;
            if (!string.IsNullOrEmpty(allianceRoomId))
                rq.RoomIds.Add(allianceRoomId);
        }

        public void AutorefreshSucceed(AutoRefreshResponseDto response)
        {
            var res = response.ChatRefresh;
            // A reply with no chat part leaves the session, known id and rooms unchanged.
            if (res == null)
                return;

            lock (_rooms)
            {
                // if sessionId wasn't equals - clear all (such clearance is performed on a server)
                if (_sessionId != res.SessionId)
                    _rooms.Clear();
            }

            // Stored only after the comparison above, so the check sees the previous session.
            _sessionId = res.SessionId;
            _knownMessageId = res.KnownMessageId;

            // With no room updates nothing is merged and OnChatUpdated is not raised.
            if (res.RoomUpdates == null || res.RoomUpdates.Count == 0)
                return;

            List<long> blackList = null;
            UserChatSettings chatSettings;
            // Settings are cloned and the black list copied while the user is open for reading, so
            // the merge below works on snapshots outside that scope.
            using (var user = AppModel.ReadUser())
            {
                // Null settings reach IsShow as null, which shows every administrative message.
                chatSettings = user.ChatSettings.Get() == null ? null : user.ChatSettings.Get().Clone();
                if (user.Messages.BlackList.Count > 0)
                    blackList = new List<long>(user.Messages.BlackList);
            }

            res.RoomUpdates.ForEach(roomUpdate =>
            {
                roomUpdate.Messages.ForEach(message =>
                {
                    // Censoring comes before the admin copy below, and the copies share these
                    // message objects, so every room gets the censored text.
                    message.Text = ProfanityManager.Censor(message.Text);
                });

                // The copy happens before black-list filtering, so copied admin messages are not
                // filtered by sender; the admin room itself is then stored like any other room.
                if (roomUpdate.RoomId == AdminRoomId)
                {
                    AddAdminMessages(RadioRoomId, roomUpdate, chatSettings);
                    AddAdminMessages(AllianceRoomId, roomUpdate, chatSettings);
                }

                if (blackList != null)
                    roomUpdate.Messages.RemoveAll(m => blackList.Contains(m.UserId));

                lock (_rooms)
                {
                    var isNewRoom = false;
                    ChatRoom room;
                    // An existing room takes the new messages at its end; an unknown room is
                    // stored as the update object itself.
                    if (_rooms.TryGetValue(roomUpdate.RoomId, out room))
                        room.Messages.AddRange(roomUpdate.Messages);
                    else
                    {
                        _rooms[roomUpdate.RoomId] = roomUpdate;
                        room = roomUpdate;
                        isNewRoom = true;
                    }

                    // Oldest messages drop from the front: with a limit of 100 and 130 messages,
                    // the first 30 go. This trims only the room of the current update.
                    var extraMessages = room.Messages.Count - MaxMessagesPerRoom;
                    if (extraMessages > 0)
                        room.Messages.RemoveRange(0, extraMessages);

                    // The unread count is replaced, not added to, and counts only this update's
                    // messages from other users. A first-seen room keeps 0, but a room first
                    // created by AddAdminMessages counts as existing here.
                    if (!isNewRoom)
                        room.NewMessagesCount = roomUpdate.Messages.Count(m => m.UserId != _userId);
                }
            });

            // Runs once after all room updates are merged and ends by raising OnChatUpdated.
            RefreshUserNotes();
        }

        /// <summary>
        /// Collects the ids of message authors and of users named in administrative messages across
        /// all rooms, keeping only those with no loaded note.
        /// </summary>
        private void RefreshUserNotes()
        {
            var users = new HashSet<long>();
            lock (_rooms)
            {
                foreach (var pair in _rooms)
                {
                    foreach (var message in pair.Value.Messages)
                    {
                        TryAdd(users, message.UserId);
                        if (message.AdministrativeMessage != null && message.AdministrativeMessage.UserId.HasValue)
                            TryAdd(users, message.AdministrativeMessage.UserId.Value);
                    }
                }
            }

            // Nothing to fetch, so the event is raised at once.
            if (users.Count == 0)
            {
                OnChatUpdated.Enqueue();
                return;
            }

            // Here the event is raised only when the notes command succeeds.
            new GetNotesCmd(users.ToList(), null, null, true, true, true)
                .IfOk(cmd => OnChatUpdated.Enqueue())
                .Execute();
        }

        private void TryAdd(HashSet<long> users, long id)
        {
            if (!AppModel.UserNotes.Contains(id))
                users.Add(id);
        }

        /// <summary>
        /// Builds display text from localized templates; returns null for UserMessage, for unlisted
        /// types, and whenever data a branch needs is missing or disabled.
        /// </summary>
        public string GetAdministrativeMessage(AdministrativeChatMessage message)
        {
            if(message == null)
                throw new NullReferenceException("Message == null");

            string messageText = null;
            switch (message.Type)
            {
                case AdministrativeChatMessageType.EnemyRequestAccepted:
                    messageText = BuildDiplomaticRelationText("common-administrativeMessage-enemyRequestAccepted", message);
                    break;
                case AdministrativeChatMessageType.WarRequestAccepted:
                    messageText = BuildDiplomaticRelationText("common-administrativeMessage-warRequestAccept", message);
                    break;
                case AdministrativeChatMessageType.WarRequestDeclined:
                    messageText = BuildDiplomaticRelationText("common-administrativeMessage-warRequestDeclined", message);
                    break;
                case AdministrativeChatMessageType.WarCanceled:
                    messageText = BuildDiplomaticRelationText("common-administrativeMessage-warCanceled", message);
                    break;
                case AdministrativeChatMessageType.PvpRatingWinner:
                    // Needs the winner's user note, which RefreshUserNotes loads; without it the
                    // text stays null.
                    if (message.UserId != null)
                    {
                        var userNote = AppModel.UserNotes[message.UserId.Value];
                        if (userNote != null)
                            messageText = string.Format(Localizer.Instance.Localize("common-administrativeMessage-pvpRatingWinner"), userNote.SectorName, message.Points);
                    }
                    break;
                case AdministrativeChatMessageType.TowerOccuppied:
                    // Picks one of three templates by which alliances are present: both, only A,
                    // or otherwise B alone.
                    if (message.AllianceA != null && message.AllianceB != null)
                        messageText = Localizer.Instance.Localize("common-administrativeMessage-towerOccupied", message.AllianceNameA, message.TowerNumber, message.TowerPos.X, message.TowerPos.Y, message.AllianceNameB);
                    else if (message.AllianceA != null)
                        messageText = Localizer.Instance.Localize("common-administrativeMessage-towerOccupied2", message.AllianceNameA, message.TowerNumber, message.TowerPos.X, message.TowerPos.Y);
                    else
                        messageText = Localizer.Instance.Localize("common-administrativeMessage-towerOccupied3", message.AllianceNameB, message.TowerNumber, message.TowerPos.X, message.TowerPos.Y);
                    break;
                case AdministrativeChatMessageType.TowerUpgraded:
                    messageText = Localizer.Instance.Localize("common-administrativeMessage-towerUpgraded", message.AllianceNameA, message.TowerNumber, message.TowerPos.X, message.TowerPos.Y, message.TowerLevel);
                    break;
                case AdministrativeChatMessageType.AllianceAchivementReceived:
                    // Skipped when the type id is absent, unknown to static data, or in the
                    // disabled list; a null disabled list disables nothing.
                    if (message.AchievementTypeId != null)
                    {
                        var achievementType = StaticData.Current.AllianceData.GetAchievementType(message.AchievementTypeId.Value);
                        if (achievementType != null)
                        {
                            if (
                                StaticData.Current.AllianceData.DisabledAchievementTypes == null ||
                                !StaticData.Current.AllianceData.DisabledAchievementTypes.Contains(
                                    (int) achievementType.TypeId))
                            {
                                messageText = Localizer.Instance.Localize("common-administrativeMessage-allianceAchievementReceived",
                                    message.AllianceNameA, achievementType.TextName.Value, message.AchievementLevel);
                            }
                        }
                    }
                    break;
                case AdministrativeChatMessageType.WeeklyRatingUpdated:
                    messageText = Localizer.Instance.Localize("common-administrativeMessage-weeklyRatingUpdated");
                    break;
                case AdministrativeChatMessageType.ResourceMinesAdded:
                    messageText = Localizer.Instance.Localize("common-administrativeMessage-resourceMinesAdded");
                    break;
                case AdministrativeChatMessageType.ArtifactMinesAdded:
                    messageText = Localizer.Instance.Localize("common-administrativeMessage-artifactMinesAdded");
                    break;
                case AdministrativeChatMessageType.TowersAdded:
                    messageText = Localizer.Instance.Localize("common-administrativeMessage-towersAdded");
                    break;
                case AdministrativeChatMessageType.UserMessage:
                    break;
            }
            return messageText;
        }

        /// <summary>
        /// Prefers the alliance names carried in the message, then falls back to cached alliance
        /// notes by id; a side with neither is passed to the localizer as null.
        /// </summary>
        private static string BuildDiplomaticRelationText(string text, AdministrativeChatMessage message)
        {
            if(message == null)
                throw new NullReferenceException("Message == null");

            string allianceA = null;
            string allianceB = null;

            if (!string.IsNullOrEmpty(message.AllianceNameA))
                allianceA = message.AllianceNameA;
            else if (message.AllianceA != null)
            {
                var allianceNote = AppModel.AllianceNotes[message.AllianceA.Value];
                allianceA = allianceNote.Name;
            }

            if (!string.IsNullOrEmpty(message.AllianceNameB))
                allianceB = message.AllianceNameB;
            else if (message.AllianceB != null)
            {
                var allianceNote = AppModel.AllianceNotes[message.AllianceB.Value];
                allianceB = allianceNote.Name;
            }
            return Localizer.Instance.Localize(text, allianceA, allianceB);
        }

        /// <summary>
        /// Ensures the target room exists, creating and storing an empty one if needed, then adds
        /// the admin messages the settings allow for that kind of room. A null or empty id, such as
        /// a missing alliance room, is skipped.
        /// </summary>
        private void AddAdminMessages(string roomId, ChatRoom adminRoom, UserChatSettings settings)
        {
            if (string.IsNullOrEmpty(roomId))
                return;
            var room = GetRoom(roomId);
            if (room == null)
            {
                room = new ChatRoom {RoomId = roomId, Messages = new List<ChatMessage>()};
                lock (_rooms)
                {
                    _rooms[roomId] = room;
                }
            }

            // Decides whether IsShow reads the radio flags or the alliance flags.
            bool isRadioRoom = roomId == RadioRoomId;
            // A room with messages gets a time-ordered merge; an empty room takes the shown
            // messages in their given order.
            if (room.Messages.Count > 0)
                AddApplySort(room.Messages, adminRoom.Messages, isRadioRoom, settings);
            else
            {
                foreach (var message in adminRoom.Messages)
                {
                    if (IsShow(message.AdministrativeMessage.Type, isRadioRoom, settings))
                        room.Messages.Add(message);
                }
            }
        }

        /// <summary>
        /// Inserts each shown message of messages2 after the last message in messages1 whose time
        /// is not later than its own. For times [1, 3, 5], a message at 4 stops at 3 and goes to
        /// index 2, giving [1, 3, 4, 5]. A message at 0 finds none and goes to index 0, and equal
        /// times place it after the existing one.
        /// </summary>
        private void AddApplySort(List<ChatMessage> messages1, List<ChatMessage> messages2, bool isRadioRoom, UserChatSettings settings)
        {
            for (var i = messages2.Count - 1; i >= 0; i--)
            {
                var message2 = messages2[i];
                if (!IsShow(message2.AdministrativeMessage.Type, isRadioRoom, settings))
                    continue;

                var lastI = messages1.Count - 1;
                var isLast = true;
                for (var j = lastI; j >= 0; j--)
                {
                    var message1 = messages1[j];
                    lastI = j;
                    if (message2.Time >= message1.Time)
                    {
                        isLast = false;
                        break;
                    }
                }

                messages1.Insert(lastI + (isLast ? 0 : 1), message2);
            }
        }

        /// <summary>
        /// Null settings show everything, and unlisted types such as PvpRatingWinner and
        /// UserMessage are always shown.
        /// </summary>
        private bool IsShow(AdministrativeChatMessageType type, bool isRadioRoom, UserChatSettings settings)
        {
            if (settings == null)
                return true;

            switch (type)
            {
                case AdministrativeChatMessageType.EnemyRequestAccepted:
                case AdministrativeChatMessageType.WarRequestAccepted:
                case AdministrativeChatMessageType.WarRequestDeclined:
                case AdministrativeChatMessageType.WarCanceled:
                    return isRadioRoom ? settings.RadioDiplomaticRelations : settings.AllianceDiplomaticRelations;

                case AdministrativeChatMessageType.TowerOccuppied:
                case AdministrativeChatMessageType.TowerUpgraded:
                    return isRadioRoom ? settings.RadioTowerActions : settings.AllianceTowerActions;

                case AdministrativeChatMessageType.AllianceAchivementReceived:
                    return isRadioRoom ? settings.RadioAchievements : settings.AllianceAchievements;

                case AdministrativeChatMessageType.ResourceMinesAdded:
                case AdministrativeChatMessageType.ArtifactMinesAdded:
                    return isRadioRoom ? settings.RadioMinesAdded : settings.AllianceMinesAdded;

                case AdministrativeChatMessageType.TowersAdded:
                    return isRadioRoom ? settings.RadioTowersAdded : settings.AllianceTowersAdded;

                case AdministrativeChatMessageType.WeeklyRatingUpdated:
                    return isRadioRoom ? settings.RadioWeeklyRatings : settings.AllianceWeeklyRatings;
            }
            return true;
        }

        private int GetRoomMessagesCount(ChatRoom room)
        {
            return room == null ? 0 : room.NewMessagesCount;
        }

        /// <summary>
        /// The room of one language region that the user falls in. Players are bucketed by id as
        /// in the radio rooms, since the sign-in gives that one room size.
        /// </summary>
        public string GetRegionalRoomId(AllianceLanguage language)
        {
            // With a zero room size every user gets index 1.
            var regionalRoomIndex = UsersPerRadioRoom == 0 ? 1 : _userId / UsersPerRadioRoom + 1;
            // Yields "r.", the locale, a dot, then the index.
            return string.Format("{0}{1}.{2}", RegionalRoomPrefix, Assets.Model.Base.Common.Settings.LanguageHelper.ToLocale(language), regionalRoomIndex);
        }

        #region Ban management

        /// <summary>
        /// Null for an empty id or for a room with no stored info.
        /// </summary>
        public BanRoomInfo GetBanInfo(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            lock (_syncObject)
            {
                BanRoomInfo result;
                return _roomBanInfos.TryGetValue(id, out result) ? result : null;
            }
        }

        /// <summary>
        /// Merges into the stored infos: listed rooms are overwritten, others kept, and nothing is
        /// removed.
        /// </summary>
        public void UpdateBanInfos(Dictionary<string, BanRoomInfo> infos)
        {
            if (infos == null)
            {
                return;
            }

            lock (_syncObject)
            {
                foreach (var pair in infos)
                {
                    var roomId = pair.Key;
                    var info = pair.Value;
                    _roomBanInfos[roomId] = info;
                }
            }
        }

        #endregion
    }
}
