/*
 * Room id and messages come from the server; NewMessagesCount has no JSON key and is set only on
 * the client.
 */
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Chat.Data
{
    public class ChatRoom
    {
        [Json("r")] public string RoomId;
        [Json("m")] public List<ChatMessage> Messages;
        
        public int NewMessagesCount;
    }
}
