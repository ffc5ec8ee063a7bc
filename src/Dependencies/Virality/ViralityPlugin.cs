/*
 * Opens the Android SMS or mail composer by calling a method on the current Unity activity through
 * JNI, then logs the message as a warning. Each method gets UnityPlayer's static currentActivity
 * and calls a Java method on it by name. The using blocks release both Java references after the
 * call.
 */
using System;
using Assets.Dependencies.Logging;
using Assets.Model.Common.Logging;
using UnityEngine;

namespace Assets.Dependencies.Virality
{
    public static class ViralityPlugin
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static void OpenNativeSMSClient(String message)
        {
			using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					activity.Call("OpenSMSClient", message);
				}
			}

			// Logged only after the Java call returns, so an exception from the call skips this
			// line.
			Log.WarnFormat("OpenNativeSMSClient for Android, message: {0}", message);
		}

        public static void OpenNativeMailClient(String subject, String message, String info)
        {
            using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    activity.Call("OpenMailClient", subject, message);
                }
            }

            Log.WarnFormat("OpenNativeMailClient for Android, subject: {0} and message: {1}", subject, message);
        }
    }
}
