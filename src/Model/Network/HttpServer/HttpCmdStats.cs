/*
 * Process-wide public counters for HTTP requests, failed requests and response length.
 */
namespace Assets.Model.Network.HttpServer
{
    public static class HttpCmdStats
    {
        public static long RequestTotal;
        public static long RequestFailed;
        public static long ResponseLength;
    }
}
