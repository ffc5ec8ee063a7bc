// Stand-in for the Flurry analytics SDK plugin: sessions and events are sent nowhere.
using System.Collections.Generic;

namespace Assets.Dependencies.Advertising
{
    public static class Flurry
    {
        public static void OnStartSession(string apiKey)
        {
        }

        public static void OnEndSession()
        {
        }

        public static void SetUserId(string userId)
        {
        }

        public static void LogEvent(string eventName, Dictionary<string, string> parameters)
        {
        }
    }
}
