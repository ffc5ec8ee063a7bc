/*
 * Three command lifecycle states; Inactive is 0 and the default.
 */
namespace Assets.Model.Network.GameServer.Utils
{
    public enum CmdState
    {
        Inactive,
        Active,
        Finishing
    }
}
