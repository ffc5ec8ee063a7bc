using UnityEngine;

namespace Assets.Dependencies.Utility
{
    public static class MobileUtility
    {
        /// <summary>
        /// Opens the page in its own app when the device has that app, else in the browser. No
        /// such app can be asked for on this platform, so the browser URL is opened.
        /// </summary>
        public static void TryOpenNativeApp(string nativeUrl, string webUrl)
        {
            Application.OpenURL(webUrl);
        }
    }
}
