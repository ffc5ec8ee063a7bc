/*
 * One named set of build values: bundle and version strings, an application id, per-platform
 * update URLs, and per-platform keys for third-party services. BuildSettings keeps these in a list
 * and selects one of them.
 */
using UnityEngine;

namespace Assets.Build
{
    /// <summary>
    /// Serializable so that Unity can store these public fields inside the BuildSettings asset.
    /// </summary>
    [System.Serializable]
    public class BuildConfig
    {
        public string Name;

        public string BundleIdentifier;
        public string ProductName;
        public string BundleVersion;
        public string ClientVersion;

        public int ApplicationId;
        /// <summary>
        /// The update URLs are kept separately per platform, but BuildSettings.UpdateUrl returns
        /// only the Android one.
        /// </summary>
        public string UpdateUrlAndroid;
        public string UpdateUrlIos;

        public string AppleApplicationId;
        public string AndroidBuckupKey;
        public string AndroidPushNotificationsSenderId;
        public string AndroidPlayGamesId;
        public string AppleItunesId;
        public string AdxClientId;

        public string FlurryAppClientIdAndroid;
        public string FlurryAppClientIdIos;

        public string CrittercismAppClientIdIos;
        public string CrittercismAppClientIdAndroid;

        public string HelpshiftApiKey;
        public string HelpshiftDomain;
        public string HelpshiftApplicationIdIos;
        public string HelpshiftApplicationIdAndroid;

        public string ChartBoostAppIdAndroid;
        public string ChartBoostAppSignatureAndroid;
        public string ChartBoostAppIdIos;
        public string ChartBoostAppSignatureIos;

        public string GoogleAnalyticsCode;

        public string FacebookAppId;

        public string ViberAppId;

        public AuthSettings AuthSettings;
    }
}
