/*
 * Auto-refresh request body whose constructor creates the chat refresh request, so a new instance
 * carries one under "chat".
 */
namespace Assets.Model.Gameplay.AutoRefresh
{
    using Serialization;
    using Network.GameServer.Dto;
    using Model.Gameplay.Chat.Data;

    public class AutoRefreshRequestDto : RequestDto
    {
        [Json("chat")]
        public ChatRefreshRequest ChatRefresh;

        public AutoRefreshRequestDto()
        {
            ChatRefresh = new ChatRefreshRequest();
        }
    }
}
