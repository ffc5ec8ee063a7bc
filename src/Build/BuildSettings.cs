/*
 * Gives static access to the build configuration currently selected in a ScriptableObject asset.
 * The asset is loaded once from Resources under the name BuildSettings and cached; if none is
 * found, an in-memory instance is created instead. Each property reads or writes a field of the
 * config at _currentConfigIndex in _configs. Setters change a value only when it differs, then
 * call MarkAsDirty, whose body is empty. BuildConfig is a class, so setters change the stored list
 * entry itself.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Build
{
    public class BuildSettings : ScriptableObject
    {
        private const string BuildSettingsPath = "Resources";
        private const string BuildSettingsAssetName = "BuildSettings";
        private const string BuildSettingsAssetExtension = ".asset";
        /// <summary>
        /// Cached after the first access, and every static member goes through it.
        /// </summary>
        private static BuildSettings _instance;

        /// <summary>
        /// Serialized by Unity into the asset, so these fields hold the saved configs and the
        /// current selection.
        /// </summary>
        [SerializeField]
        private List<BuildConfig> _configs;
        [SerializeField]
        private int _currentConfigIndex;

        private static BuildSettings Instance
        {
            get
            {
                // Resources.Load returns null when no asset of that name exists under a Resources
                // folder, and the as cast gives null for another type. Either way CreateAsset
                // supplies an instance, which is cached like a loaded one.
                return _instance ?? (_instance = Resources.Load(BuildSettingsAssetName) as BuildSettings ?? CreateAsset());
            }
        }
        public static BuildConfig CurrentConfig
        {
            // Re-resolved on every access, so changing CurrentConfigIndex switches all the
            // properties below at once.
            get { return GetCurrentConfig(Instance); }
        }
        public static int CurrentConfigIndex
        {
            get { return Instance._currentConfigIndex; }
            set
            {
                // An equal value returns early, so MarkAsDirty runs only on a real change; the
                // index is not checked against _configs here.
                if (Instance._currentConfigIndex == value) return;
                Instance._currentConfigIndex = value;
                MarkAsDirty();
            }
        }
        public static int ApplicationId
        {
            get { return CurrentConfig.ApplicationId; }
            set
            {
                // This compare, assign, MarkAsDirty pattern repeats in every setter below, each
                // writing into the config selected at that moment.
                if (CurrentConfig.ApplicationId == value) return;
                CurrentConfig.ApplicationId = value;
                MarkAsDirty();
            }
        }
        public static string UpdateUrl
        {
            // Returns the Android URL on every platform; UpdateUrlIos is not read here.
            get { return CurrentConfig.UpdateUrlAndroid; }
        }
        public static string BundleIdentifier
        {
            get { return CurrentConfig.BundleIdentifier; }
            set
            {
                if (CurrentConfig.BundleIdentifier == value) return;
                CurrentConfig.BundleIdentifier = value;
                MarkAsDirty();
            }
        }
        public static string ProductName
        {
            get { return CurrentConfig.ProductName; }
            set
            {
                if (CurrentConfig.ProductName == value) return;
                CurrentConfig.ProductName = value;
                MarkAsDirty();
            }
        }
        public static string BundleVersion
        {
            get { return CurrentConfig.BundleVersion; }
            set
            {
                if (CurrentConfig.BundleVersion == value) return;
                CurrentConfig.BundleVersion = value;
                MarkAsDirty();
            }
        }
        public static string ClientVersion
        {
            get { return CurrentConfig.ClientVersion; }
            set
            {
                if (CurrentConfig.ClientVersion == value) return;
                CurrentConfig.ClientVersion = value;
                MarkAsDirty();
            }
        }
        public static string AndroidBuckupKey
        {
            get { return CurrentConfig.AndroidBuckupKey; }
            set
            {
                if (CurrentConfig.AndroidBuckupKey == value) return;
                CurrentConfig.AndroidBuckupKey = value;
                MarkAsDirty();
            }
        }
        public static string AppleApplicationId
        {
            get { return CurrentConfig.AppleApplicationId; }
            set
            {
                if (CurrentConfig.AppleApplicationId == value) return;
                CurrentConfig.AppleApplicationId = value;
                MarkAsDirty();
            }
        }
        public static string AndroidPlayGamesId
        {
            get { return CurrentConfig.AndroidPlayGamesId; }
            set
            {
                if (CurrentConfig.AndroidPlayGamesId == value) return;
                CurrentConfig.AndroidPlayGamesId = value;
                MarkAsDirty();
            }
        }
        public static string AndroidPushNotificationsSenderId
        {
            get { return CurrentConfig.AndroidPushNotificationsSenderId; }
            set
            {
                if (CurrentConfig.AndroidPushNotificationsSenderId == value) return;
                CurrentConfig.AndroidPushNotificationsSenderId = value;
                MarkAsDirty();
            }
        }
        public static string AppleItunesId
        {
            get { return CurrentConfig.AppleItunesId; }
            set
            {
                if (CurrentConfig.AppleItunesId == value) return;
                CurrentConfig.AppleItunesId = value;
                MarkAsDirty();
            }
        }
        public static string AdxClientId
        {
            get { return CurrentConfig.AdxClientId; }
            set
            {
                if (CurrentConfig.AdxClientId == value) return;
                CurrentConfig.AdxClientId = value;
                MarkAsDirty();
            }
        }
        public static string FlurryAppClientId
        {
            // Read-only, and only the Android client id is exposed.
            get { return CurrentConfig.FlurryAppClientIdAndroid; }
        }
        public static string CrittercismAppClientIdIos
        {
            get { return CurrentConfig.CrittercismAppClientIdIos; }
            set
            {
                if (CurrentConfig.CrittercismAppClientIdIos == value) return;
                CurrentConfig.CrittercismAppClientIdIos = value;
                MarkAsDirty();
            }
        }
        public static string CrittercismAppClientIdAndroid
        {
            get { return CurrentConfig.CrittercismAppClientIdAndroid; }
            set
            {
                if (CurrentConfig.CrittercismAppClientIdAndroid == value) return;
                CurrentConfig.CrittercismAppClientIdAndroid = value;
                MarkAsDirty();
            }
        }
        public static string HelpshiftApiKey
        {
            get { return CurrentConfig.HelpshiftApiKey; }
            set
            {
                if (CurrentConfig.HelpshiftApiKey == value) return;
                CurrentConfig.HelpshiftApiKey = value;
                MarkAsDirty();
            }
        }
        public static string HelpshiftDomain
        {
            get { return CurrentConfig.HelpshiftDomain; }
            set
            {
                if (CurrentConfig.HelpshiftDomain == value) return;
                CurrentConfig.HelpshiftDomain = value;
                MarkAsDirty();
            }
        }
        public static string HelpshiftApplicationIdIos
        {
            get { return CurrentConfig.HelpshiftApplicationIdIos; }
            set
            {
                if (CurrentConfig.HelpshiftApplicationIdIos == value) return;
                CurrentConfig.HelpshiftApplicationIdIos = value;
                MarkAsDirty();
            }
        }
        public static string HelpshiftApplicationIdAndroid
        {
            get { return CurrentConfig.HelpshiftApplicationIdAndroid; }
            set
            {
                if (CurrentConfig.HelpshiftApplicationIdAndroid == value) return;
                CurrentConfig.HelpshiftApplicationIdAndroid = value;
                MarkAsDirty();
            }
        }
        public static string ChartBoostAppIdAndroid
        {
            get { return CurrentConfig.ChartBoostAppIdAndroid; }
            set
            {
                if (CurrentConfig.ChartBoostAppIdAndroid == value) return;
                CurrentConfig.ChartBoostAppIdAndroid = value;
                MarkAsDirty();
            }
        }
        public static string ChartBoostAppSignatureAndroid
        {
            get { return CurrentConfig.ChartBoostAppSignatureAndroid; }
            set
            {
                if (CurrentConfig.ChartBoostAppSignatureAndroid == value) return;
                CurrentConfig.ChartBoostAppSignatureAndroid = value;
                MarkAsDirty();
            }
        }
        public static string ChartBoostAppIdIos
        {
            get { return CurrentConfig.ChartBoostAppIdIos; }
            set
            {
                if (CurrentConfig.ChartBoostAppIdIos == value) return;
                CurrentConfig.ChartBoostAppIdIos = value;
                MarkAsDirty();
            }
        }
        public static string ChartBoostAppSignatureIos
        {
            get { return CurrentConfig.ChartBoostAppSignatureIos; }
            set
            {
                if (CurrentConfig.ChartBoostAppSignatureIos == value) return;
                CurrentConfig.ChartBoostAppSignatureIos = value;
                MarkAsDirty();
            }
        }
        public static string GoogleAnalyticsCode
        {
            get { return CurrentConfig.GoogleAnalyticsCode; }
            set
            {
                if (CurrentConfig.GoogleAnalyticsCode == value) return;
                CurrentConfig.GoogleAnalyticsCode = value;
                MarkAsDirty();
            }
        }
        public static string FacebookAppId
        {
            get { return CurrentConfig.FacebookAppId; }
            set
            {
                if (CurrentConfig.FacebookAppId == value) return;
                CurrentConfig.FacebookAppId = value;
                MarkAsDirty();
            }
        }
        public static string ViberAppId
        {
            // Read-only, unlike most properties here.
            get { return CurrentConfig.ViberAppId; }
        }
        /// <summary>
        /// The auth servers this build may use and which of them is in use.
        /// </summary>
        public static AuthSettings AuthSettings
        {
            get { return CurrentConfig.AuthSettings; }
        }

        private static BuildSettings CreateAsset()
        {
            // CreateInstance makes an instance in memory only; this method does not save it as an
            // asset.
            var instance = CreateInstance<BuildSettings>();

            return instance;
        }
        public static BuildConfig GetCurrentConfig(BuildSettings instance)
        {
            var configs = instance._configs;
            var configIndex = instance._currentConfigIndex;

            // No range check is made, so an index outside _configs, or a null list, makes this
            // access throw.
            return configs[configIndex];
        }
        private static void MarkAsDirty()
        {
        }
    }
}
