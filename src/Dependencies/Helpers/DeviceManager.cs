using System.Globalization;
using Assets.Build;
using UnityEngine;

namespace Assets.Dependencies.Helpers
{
    /// <summary>
    /// Facts about the device the game runs on, read from the engine and the build settings.
    /// </summary>
    public static class DeviceManager
    {
        public static string GetModelFullName()
        {
            return SystemInfo.deviceModel;
        }

        public static string GetOperatingSystem()
        {
            return SystemInfo.operatingSystem;
        }

        public static string GetUniqueDeviceIdentifier()
        {
            return SystemInfo.deviceUniqueIdentifier;
        }

        /// <summary>
        /// The culture name, such as "en-US"; empty for the invariant culture.
        /// </summary>
        public static string GetLocale()
        {
            return CultureInfo.CurrentCulture.Name;
        }

        public static string GetBundleName()
        {
            return BuildSettings.BundleIdentifier;
        }

        /// <summary>
        /// Null: the advertising id comes from Google Play services, which this platform lacks.
        /// </summary>
        public static string RequestGoogleAdvertisingId()
        {
            return null;
        }

        /// <summary>
        /// Reports a sign-in without an advertising id to the device's install tracker. This
        /// platform has none, so nothing is sent.
        /// </summary>
        public static void TrackUserSingIn(object signInRequest)
        {
        }
    }
}
