/*
 * Base command contract that exposes only a string Tag.
 */
namespace Assets.Model.Network.GameServer.Utils
{
    public interface ICmd
    {
        string Tag { get; }
    }
}
