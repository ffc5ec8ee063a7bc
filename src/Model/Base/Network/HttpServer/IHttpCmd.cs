/*
 * Minimal HTTP command that can be executed or aborted.
 */
namespace Assets.Model.Base.Network.HttpServer {
  public interface IHttpCmd {
    void Execute();

    void Abort();
  }
}
