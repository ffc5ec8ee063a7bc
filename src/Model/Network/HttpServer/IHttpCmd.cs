/*
 * Contract for a command that can be started and aborted.
 */
namespace Assets.Model.Network.HttpServer
{
    public interface IHttpCmd
    {
        void Execute();
        void Abort();
    }
}
