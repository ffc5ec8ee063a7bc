// Stand-in for the Adjust attribution SDK plugin: events are sent nowhere.
namespace Assets.Dependencies.Advertising.Adjust
{
    public static class AdjustPlugin
    {
        public static void TrackEvent(string eventToken)
        {
        }
    }
}
