/*
 * Four alliance commands send chat room changes to the server. When the server accepts a change,
 * OnOkPartial copies it into the local alliance chat data through the chat wrapper's SetRoom,
 * RemoveRoom or SetBan, inside an EditUser block. Each command keeps what it sent in a field, so
 * the local edit repeats exactly the request. The unban command reuses the ban input type and
 * leaves BanSeconds unset.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Chat
{
    /// <summary>
    /// Creates or changes one of the alliance's chat rooms; on success the room is stored
    /// locally as sent.
    /// </summary>
    public class SetAllianceChatRoomCmd : AllianceCmd<SetAllianceChatRoomCmd.Input>
    {
        /// <summary>
        /// Kept so OnOkPartial applies the same room, name and ranks that were sent.
        /// </summary>
        private readonly Input _input;

        public SetAllianceChatRoomCmd(AllianceChatRoomId room, string name, List<AllianceMemberRankId> ranks)
        {
            // The ranks list is held by reference, not copied; SetRoom later converts it into a
            // new list.
            _input = new Input { Room = room, Name = name, AllowedRanks = ranks };
            Init("Alliance.SetChatRoom", _input);
        }

        protected override void OnOkPartial()
        {
            using (var user = AppModel.EditUser())
                user.Alliance.Chat.SetRoom(_input.Room, _input.Name, _input.AllowedRanks);
        }

        public class Input
        {
            [Json("r")] public AllianceChatRoomId Room;
            [Json("n")] public string Name;
            [Json("a")] public List<AllianceMemberRankId> AllowedRanks;
        }
    }

    public class RemoveAllianceChatRoomCmd : AllianceCmd<AllianceChatRoomId>
    {
        private readonly AllianceChatRoomId _room;

        public RemoveAllianceChatRoomCmd(AllianceChatRoomId room)
        {
            _room = room;
            // The bare room id is the whole payload.
            Init("Alliance.RemoveChatRoom", room);
        }

        protected override void OnOkPartial()
        {
            using (var user = AppModel.EditUser())
                user.Alliance.Chat.RemoveRoom(_room);
        }
    }

    /// <summary>
    /// Bans a member from a room for the given time, counted from now on the server clock.
    /// </summary>
    public class AllianceChatBanUserCmd : AllianceCmd<AllianceChatBanUserCmd.Input>
    {
        private readonly Input _input;
        /// <summary>
        /// Kept apart from the input because the input holds only whole seconds.
        /// </summary>
        private readonly TimeSpan _banTime;

        public AllianceChatBanUserCmd(long userId, AllianceChatRoomId room, TimeSpan banTime)
        {
            _banTime = banTime;
            // The cast truncates, so a ban of 90.7 seconds is sent as 90.
            _input = new Input { UserId = userId, Room = room, BanSeconds = (long)banTime.TotalSeconds };
            Init("Alliance.ChatBanUser", _input);
        }

        protected override void OnOkPartial()
        {
            // The local end is counted from the server time when the success is handled and uses
            // the full TimeSpan. For example, a 90.7 s ban ends 90.7 s after that moment.
            using (var user = AppModel.EditUser())
                user.Alliance.Chat.SetBan(_input.Room, _input.UserId, AppModel.ServerTime.UtcNow + _banTime);
        }

        public class Input
        {
            [Json("u")] public long UserId;
            [Json("r")] public AllianceChatRoomId Room;
            [Json("t")] public long BanSeconds;
        }
    }

    public class AllianceChatUnbanUserCmd : AllianceCmd<AllianceChatBanUserCmd.Input>
    {
        private readonly AllianceChatBanUserCmd.Input _input;

        public AllianceChatUnbanUserCmd(long userId, AllianceChatRoomId room)
        {
            // BanSeconds keeps its default of 0.
            _input = new AllianceChatBanUserCmd.Input { UserId = userId, Room = room };
            Init("Alliance.ChatUnbanUser", _input);
        }

        protected override void OnOkPartial()
        {
            // A null end time makes SetBan delete the user's ban entry.
            using (var user = AppModel.EditUser())
                user.Alliance.Chat.SetBan(_input.Room, _input.UserId, null);
        }
    }
}
