// Stand-in for the Viber SDK plugin: the Viber app is absent, so nobody signs in and a Viber login link is ignored.
using System;
using System.Collections.Generic;

namespace Assets.Dependencies.Social.Viber
{
    public static class ViberPlugin
    {
        public class Friend
        {
            public string Id;
            public string Name;
        }

        public static bool IsInstalled
        {
            get { return false; }
        }

        public static bool IsLoggedIn
        {
            get { return false; }
        }

        public static string UserId
        {
            get { return null; }
        }

        public static string UserName
        {
            get { return null; }
        }

        public static string AccessToken
        {
            get { return null; }
        }

        public static void Init(Action callback)
        {
            if (callback != null)
                callback();
        }

        /// <summary>
        /// Answers as the SDK does when the app is missing: not signed in, with an error text.
        /// </summary>
        public static void Login(Data.ViberPermissions permissions, Action<bool, string> callback)
        {
            if (callback != null)
                callback(false, "Viber is not installed");
        }

        public static void Logout()
        {
        }

        public static void GetFriends(Action<List<Friend>> callback)
        {
            if (callback != null)
                callback(new List<Friend>());
        }

        public static void OnLoginFinished(string url)
        {
        }
    }
}
