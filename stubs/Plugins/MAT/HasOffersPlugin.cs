// Stand-in for the HasOffers Mobile App Tracking (MAT) SDK plugin: events are sent nowhere.
namespace Assets.Dependencies.Advertising.MAT
{
    public static class HasOffersPlugin
    {
        public static void SetUserId(string userId)
        {
        }

        public static void SetUserLevel(int level)
        {
        }

        public static void TrackEvent(string eventName)
        {
        }
    }
}
