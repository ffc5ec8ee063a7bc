// Stand-in for the Chartboost ad SDK for Unity: no ads are shown.
namespace ChartboostSDK
{
    public static class Chartboost
    {
        public static void CreateReceiver()
        {
        }
    }
}
