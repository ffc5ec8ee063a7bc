/*
 * Auth server command contract that exposes its request and response objects.
 */
using Assets.Model.Network.GameServer.Utils;

namespace Assets.Model.Network.AuthServer
{
    public interface IAuthCmd: ICmd
    {
        AuthRequest Request { get; }
        AuthResponse Response { get; }
    }
}
