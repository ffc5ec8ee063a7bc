// Stand-in for the Google Play Games services plugin: the service is absent and nobody signs in.
using System;

namespace Assets.Dependencies.Social.GooglePlayGames
{
    public static class GoogleGamesPlugin
    {
        public static bool IsActive
        {
            get { return false; }
        }

        public static string AccountName
        {
            get { return null; }
        }

        public static void Init(Action onLogout)
        {
        }

        public static void Login(bool force, Action<bool> callback)
        {
            if (callback != null)
                callback(false);
        }

        public static void Logout()
        {
        }

        public static void ShowAchievements()
        {
        }

        public static void ReportRaiting(string boardId, long score)
        {
        }

        public static void ReportAchievements(string achievementId, int progress)
        {
        }
    }
}
