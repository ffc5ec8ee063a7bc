/*
 * Auto-refresh response body whose chat refresh result is read from "chat".
 */
namespace Assets.Model.Gameplay.AutoRefresh
{
    using Network.GameServer.Dto;
    using Serialization;
    using Model.Gameplay.Chat.Data;

    public class AutoRefreshResponseDto : ResponseDto
    {

        [Json("chat")]
        public ChatRefreshResponse ChatRefresh;

    }
}
