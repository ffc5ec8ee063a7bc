using Assets.Model.Network.GameServer.Utils;

namespace Assets.Model.Network.GameServer
{
    public interface IGameCmd: ICmd
    {
        /// <summary>
        /// Command bound to the game server request and response types.
        /// </summary>
        GameRequest Request { get; }
        GameResponse Response { get; }
    }
}
