/*
 * Retry policy for an HTTP request: a retry count, a timeout array, request ids, and a hook for
 * each retry, timeout and result-restore event.
 */
namespace Assets.Model.Base.Network.HttpServer.Failover
{
  public interface IHttpFailover
  {
    bool ReadTimeoutExtending { get; }
    int Retries { get; }
    int[] Timeouts { get; }

    string GetNextRequestId();

    void OnRetrySent();
    void OnTimeout();
    void OnTimeoutOnRead();
    void OnExtendedTimeoutReadDone();
    void OnRequestResultNotFound();
    void OnRequestResultRestored();
  }
}
