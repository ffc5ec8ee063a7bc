// Stand-in for the Apple Game Center plugin: nobody signs in and reports are refused.
using System;
using System.Collections.Generic;

namespace Assets.Dependencies.Social.GameCenter
{
    public static class GameCenterPlugin
    {
        public class AchievementProgress
        {
            public string Key;
            public int Progress;
            public Action<bool> ResultCallback;
        }

        public static void Login(Action<bool> callback)
        {
            if (callback != null)
                callback(false);
        }

        /// <summary>
        /// There is no Game Center screen to show.
        /// </summary>
        public static void ShowAchievements()
        {
        }

        public static string GetUserId()
        {
            return null;
        }

        public static string GetUserName()
        {
            return null;
        }

        public static void ReportScore(Dictionary<string, long> scores, Action<bool> callback)
        {
            if (callback != null)
                callback(false);
        }

        public static void ReportAchievements(IEnumerable<AchievementProgress> achievements)
        {
            foreach (var achievement in achievements)
            {
                if (achievement.ResultCallback != null)
                    achievement.ResultCallback(false);
            }
        }
    }
}
