/*
 * Copies text on Android by calling a Java method named CopyReferalLink on the current Unity
 * activity, passing the text and an alert message, then logs the text at warning level.
 */
using UnityEngine;
using System.Reflection;

using Assets.Dependencies.Logging;
using Assets.Model.Common.Logging;

namespace Assets.Dependencies
{
    public static class ClipboardManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        public static void CopyToClipboard(string text, string alertMessage)
        {
            // The using blocks release the Java class and activity references after the call;
            // AndroidJavaClass works only on Android.
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    activity.Call("CopyReferalLink", new object[]{text, alertMessage});
                }
            }

            Log.WarnFormat("Copied to clipboard: {0}", text);
        }
    }
}
