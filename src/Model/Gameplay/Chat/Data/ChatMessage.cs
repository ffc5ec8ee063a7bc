/*
 * One chat message from the server; AdministrativeMessage holds the event data that ChatManager
 * filters and formats for admin-room messages.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Chat.Data
{
    public class ChatMessage
    {
        [Json("i")] public long Id;
        [Json("t")] public DateTime Time;
        [Json("u")] public long UserId;
        [Json("s")] public int UserSegmentId;
        [Json("n")] public string UserName;
        [Json("m")] public string Text;
        [Json("d")] public AdministrativeChatMessage AdministrativeMessage;

    }
}
