/*
 * Process-wide static counters of HTTP requests, failures and total response length.
 */
namespace Assets.Model.Base.Network.HttpServer {
  public static class HttpCmdStats {
    public static long RequestTotal;
    public static long RequestFailed;
    public static long ResponseLength;
  }
}
