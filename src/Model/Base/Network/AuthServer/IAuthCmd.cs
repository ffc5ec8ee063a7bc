/*
 * Command to the auth server that carries a typed request and response alongside its tag.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Network.GameServer.Utils;

namespace Assets.Model.Base.Network.AuthServer {
  public interface IAuthCmd: ICmd {
    AuthRequest Request { get; }
    AuthResponse Response { get; }
  }
}
