/*
 * Define the chat part of the auto-refresh exchange: the request names the session, last known
 * message id and wanted rooms. The response returns the session, the new known id and the room
 * updates.
 */
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Chat.Data
{
    public class ChatRefreshRequest
    {
        [Json("s")] public long SessionId;
        [Json("i")] public long KnownMessageId;
        [Json("r")] public List<string> RoomIds;

        public ChatRefreshRequest()
        {
            RoomIds = new List<string>();
        }
    }


    public class ChatRefreshResponse
    {
        [Json("s")] public long SessionId;
        [Json("i")] public long KnownMessageId;
        [Json("r")] public List<ChatRoom> RoomUpdates;
    }
}
