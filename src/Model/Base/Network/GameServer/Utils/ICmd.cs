/*
 * Base command contract exposing only a string Tag.
 */
namespace Assets.Model.Base.Network.GameServer.Utils {
  public interface ICmd {
    string Tag { get; }
  }
}
