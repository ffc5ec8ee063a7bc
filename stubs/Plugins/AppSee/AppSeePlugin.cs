// Stand-in for the AppSee session-recording SDK plugin: nothing is recorded.
namespace Assets.Dependencies.Advertising.AppSee
{
    public static class AppSeePlugin
    {
        public static void SetUserId(string userId)
        {
        }

        public static void StartScreen(string screenName)
        {
        }
    }
}
