using System;
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Chat
{
    /// <summary>
    /// One of the alliance's own chat rooms: its name, the ranks that may enter and the members
    /// banned from it.
    /// </summary>
    public class AllianceChatRoomData
    {
        // Keys chosen in the style of the sibling alliance keys; no copy shows them.
        [Json("n")] public string Name;
        [Json("r")] public List<int> AllowedRanks;
        [Json("b")] public Dictionary<long, AllianceChatBannedMember> BannedMembers;
    }

    public class AllianceChatBannedMember
    {
        [Json("u")] public DateTime BannedUntil;
    }
}
