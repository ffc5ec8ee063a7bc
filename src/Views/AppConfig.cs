using System;
using Assets.ViewModel;

namespace Assets.Views
{
    /// <summary>
    /// The settings AppView is given in its scene and hands to AppViewModel.Init. AuthUrl is the
    /// auth server the app signs in with; the game server addresses come back from it.
    /// </summary>
    [Serializable]
    public class AppConfig
    {
        public string AuthUrl = "http://127.0.0.1:8480/auth.ashx";

        /// <summary>
        /// The auth servers the development popup switches between, by index.
        /// </summary>
        public string[] AuthUrls = new string[0];
    }
}
