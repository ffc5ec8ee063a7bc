// Stand-in for the Viber SDK plugin: the Viber app is absent, so a Viber login link is ignored.
namespace Assets.Dependencies.Social.Viber
{
    public static class ViberPlugin
    {
        public static void OnLoginFinished(string url)
        {
        }
    }
}
