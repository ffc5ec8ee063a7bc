// Stand-in for the AdX tracking SDK plugin: nothing is reported.
namespace Assets.Dependencies.Advertising
{
    public static class AdXTracking
    {
        public static void ReportAppOpen(string clientId, string appleId)
        {
        }

        public static void SendAdXEvent(string clientId, string eventName, string data, string currency)
        {
        }
    }
}
