/*
 * Keeps the alliance's chat rooms inside the alliance game data and edits them in place.
 * UpdateImpl takes that data from an alliance. SetRoom, RemoveRoom and SetBan then change its
 * ChatRooms dictionary, which is keyed by the room id cast to int, and create the dictionary or a
 * room's ban list when first needed. SetRoom and SetBan read _gameData with no null check, so they
 * must run only after UpdateImpl has supplied it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Chat;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances;
using Assets.Model.Gameplay.Alliances.Data;

namespace Assets.Model.Base.Gameplay.Alliances
{
    /// <summary>
    /// The alliance's own chat rooms, keyed by room id, as the alliance data holds them.
    /// </summary>
    public class AllianceChatWrapper : IAllianceWrapper
    {
        /// <summary>
        /// Set only by UpdateImpl; while it is null, Rooms returns null.
        /// </summary>
        private AllianceGameData _gameData;

        public void UpdateImpl(Alliance alliance)
        {
            _gameData = UpdatableUtils.MustBeUpdatable(alliance.GameData);
        }

        /// <summary>
        /// Null while no alliance or no room is known.
        /// </summary>
        public Dictionary<int, AllianceChatRoomData> Rooms
        {
            get { return _gameData != null ? _gameData.ChatRooms : null; }
        }

        /// <summary>
        /// Creates the room if it is missing. An existing room keeps its bans, and only its name
        /// and allowed ranks are replaced. Ranks are stored as their enum numbers in the same
        /// order, and ranks must not be null because Select is called on it.
        /// </summary>
        public void SetRoom(AllianceChatRoomId room, string name, List<AllianceMemberRankId> ranks)
        {
            if (_gameData.ChatRooms == null)
                _gameData.ChatRooms = new Dictionary<int, AllianceChatRoomData>();
            AllianceChatRoomData data;
            if (!_gameData.ChatRooms.TryGetValue((int)room, out data))
                _gameData.ChatRooms[(int)room] = data = new AllianceChatRoomData();
            data.Name = name;
            data.AllowedRanks = ranks.Select(rank => (int)rank).ToList();
        }

        public void RemoveRoom(AllianceChatRoomId room)
        {
            // With no dictionary or an unknown room, nothing changes.
            if (_gameData.ChatRooms != null)
                _gameData.ChatRooms.Remove((int)room);
        }

        /// <summary>
        /// A null time lifts the ban.
        /// </summary>
        public void SetBan(AllianceChatRoomId room, long userId, DateTime? bannedUntil)
        {
            AllianceChatRoomData data;
            // A ban for a room that is not stored is dropped and does not create the room.
            if (_gameData.ChatRooms == null || !_gameData.ChatRooms.TryGetValue((int)room, out data))
                return;
            if (bannedUntil == null)
            {
                if (data.BannedMembers != null)
                    data.BannedMembers.Remove(userId);
                return;
            }
            if (data.BannedMembers == null)
                data.BannedMembers = new Dictionary<long, AllianceChatBannedMember>();
            // Overwrites any earlier ban for this user rather than extending it.
            data.BannedMembers[userId] = new AllianceChatBannedMember { BannedUntil = bannedUntil.Value };
        }
    }
}
