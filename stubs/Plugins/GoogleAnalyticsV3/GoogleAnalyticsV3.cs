// Stand-in for the Google Analytics SDK for Unity (v3): screens and events are sent nowhere.
namespace Assets.Dependencies.Advertising.GoogleAnalyticsV3
{
    public class GoogleAnalyticsV3
    {
        private static readonly GoogleAnalyticsV3 Instance = new GoogleAnalyticsV3();

        public static GoogleAnalyticsV3 getInstance()
        {
            return Instance;
        }

        public void LogScreen(string title)
        {
        }

        public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
        {
        }

        public void LogEvent(EventHitBuilder builder)
        {
        }
    }
}

/// <summary>
/// Unlike the SDK's builder, values are not kept.
/// </summary>
public class EventHitBuilder
{
    public EventHitBuilder SetEventCategory(string eventCategory)
    {
        return this;
    }

    public EventHitBuilder SetEventAction(string eventAction)
    {
        return this;
    }
}
