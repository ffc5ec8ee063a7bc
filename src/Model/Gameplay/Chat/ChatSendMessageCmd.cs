/*
 * Sends one chat message to a room as a server command with no result; the input carries the room
 * id and text under short JSON keys, and success needs no local handling.
 */
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Chat
{
    public class ChatSendMessageCmd : GameCmdNoResult<ChatSendMessageCmd.Input>
    {
        public ChatSendMessageCmd(string message, string roomId)
        {
            Init("ChatSendMessage", new Input {Message = message, RoomId = roomId});
        }
        public static readonly int MaxMessageLength = 1024;
    
        public class Input
        {
            [Json("r")] public string RoomId;
            [Json("m")] public string Message;
        }

        protected override void OnOk() { }
    }
}
