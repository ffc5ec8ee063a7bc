/*
 * Command lifecycle: inactive, active, or finishing; values number 0 to 2.
 */
namespace Assets.Model.Base.Network.GameServer.Utils {
  public enum CmdState {
    Inactive,
    Active,
    Finishing
  }
}
