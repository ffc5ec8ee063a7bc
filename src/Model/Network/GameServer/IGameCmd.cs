/*
 * Game server command that adds a request and a response to the tag and Execute/Abort contracts.
 */
using Assets.Model.Network.GameServer.Utils;
using Assets.Model.Network.HttpServer;

namespace Assets.Model.Network.GameServer
{
    public interface IGameCmd: ICmd, IHttpCmd
    {
        GameRequest Request { get; }
        GameResponse Response { get; }
    }
}
