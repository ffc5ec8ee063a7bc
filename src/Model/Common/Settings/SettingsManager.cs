using System.Collections.Generic;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.ABTesting;
using System;
using System.Globalization;
using Assets.Model.Gameplay.Login;
using Assets.Model.Gameplay.Users;
using UnityEngine;

namespace Assets.Model.Common.Settings
{
    /// <summary>
    /// Holds server, device, social and feature settings, and stores device toggles in PlayerPrefs
    /// through Local.
    /// </summary>
    public class SettingsManager
    {
        private const string GameCultureKey = "GameCultureKey";
        private const string HdModeKey = "HdMode";
        private const string AnimationKey = "AnimationEnabled";
        private const string NotificationKey = "NotificationEnabled";
        private const string SoundKey = "SoundEnabled";
        private const string MusicKey = "MusicEnabled";
        private const string IntroGroupKey = "IntroGroup";

        public readonly LocalSettings Local = new LocalSettings();
        public readonly CloudSettings Cloud = new CloudSettings();

        //DEVICE
        public DeviceData Device;

        //BUNDLE
        public string AppBundleName;

        //SERVERS
        public AuthServerSettings AuthServer;
        public GameServerSettings GameServer;
        public BundleSettings Bundles;

        //USER SOCIAL
        public CommonSocialData SocialUser;

        //FEATURES
        public FeatureSettings Features;

        //WELCOME SCREEN (A/B test of the intro)
        public IntroTestingData WelcomeScreenData;

        public int IntroGroup
        {
            get { return Local.GetInt(IntroGroupKey); }
            set
            {
                Local.SetInt(IntroGroupKey, value);
                Local.Save();
            }
        }

        public IEnumerable<Assets.Model.Gameplay.Alliances.Data.AllianceLanguage> GetEnabledLanguages()
        {
            return LanguageHelper.GetEnabledLanguages();
        }

        //LOCAL SETTINGS
        public SettingState HdModeEnabled
        {
            // Reads through AppModel.Settings rather than this instance, so it follows the global
            // settings object.
            get { return (SettingState)AppModel.Settings.Local.GetInt(HdModeKey); }
            // Every setter saves at once so the choice survives an app kill.
            set
            {
                Local.SetInt(HdModeKey, (int)value);
                Local.Save();
            }
        }

        public bool AnimationBlocked;

        /// <summary>
        /// AnimationBlocked forces Disabled without touching the stored value, so clearing the flag
        /// brings back the user's choice.
        /// </summary>
        public SettingState AnimationEnabled
        {
            get
            {
                if (AnimationBlocked)
                    return SettingState.Disabled;

                var state = (SettingState) AppModel.Settings.Local.GetInt(AnimationKey);
                // The first read with no stored value writes Enabled, so animation defaults to on.
                if (state == SettingState.Undefined)
                {
                    state = SettingState.Enabled;
                    Local.SetInt(AnimationKey, (int)state);
                    Local.Save();
                }

                return state;
            }
            set
            {
                Local.SetInt(AnimationKey, (int)value);
                Local.Save();
            }
        }

        /// <summary>
        /// No default is written here; an unset key reads as 0 and maps to SettingState.Undefined.
        /// </summary>
        public SettingState NotificationsEnabled
        {
            get { return (SettingState)Local.GetInt(NotificationKey); }
            set
            {
                Local.SetInt(NotificationKey, (int)value);
                Local.Save();
            }
        }

        public SettingState SoundEnabledLocal
        {
            get { return (SettingState)Local.GetInt(SoundKey); }
            set
            {
                Local.SetInt(SoundKey, (int)value);
                Local.Save();
            }
        }

        public SettingState MusicEnabledLocal
        {
            get { return (SettingState)Local.GetInt(MusicKey); }
            set
            {
                Local.SetInt(MusicKey, (int)value);
                Local.Save();
            }
        }

        //METHODS
        public void Update(SignInResultDto dto)
        {
            GameServer.Update(dto);
            Features = new FeatureSettings(dto);
            AppModel.AbTest.Update(dto);
        }

        /// <summary>
        /// Short diagnostic line; each missing piece cuts it off early with a marker, " -" when
        /// there is no game server and " --" when there are no credentials.
        /// </summary>
        public string ToUserInfoString()
        {
            string versionCode = AppModel.Settings.Device.VersionCode;
            if (!string.IsNullOrEmpty(versionCode))
                versionCode = "vc" + versionCode + " ";

            if (GameServer == null)
                return versionCode + " -";

            var credentials = GameServer.Credentials;
            if (credentials == null)
                return versionCode + " --";

            var cluster = GameServer.Cluster;
            var result = string.Format("{3}v{0}:{1} {2}", credentials.ClientVersion, SvnRev.ShortString ?? "?",
                                       credentials.UserSocialId, versionCode);
            if (cluster == null)
                return result;

            var segments = GameServer.Segments;
            // The user id and segment appear only once signed in, e.g. "vc12 v5:abc um42 1001
            // c03:s01:en".
            return credentials.UserId == 0L || segments == null
                       ? string.Format("{0} c{1:00}:{2}", result, cluster.Id, cluster.Locale)
                       : string.Format("{0} {1} c{2:00}:s{3:00}:{4}", result, credentials.UserId, cluster.Id,
                                       segments.CurrentId, cluster.Locale);
        }

        /// <summary>
        /// While the app is active, the server locale wins and its two-letter language is cached
        /// for later cold starts.
        /// </summary>
        public CultureInfo GetDeviceLocale()
        {
            if (AppModel.IsActive)
            {
                var cultureInfo = new CultureInfo(AppModel.Settings.GameServer.Credentials.Locale);
                AppModel.Settings.Local.SetString(GameCultureKey, cultureInfo.TwoLetterISOLanguageName);
                AppModel.Settings.Local.Save();
                return cultureInfo;
            }

            var culture = AppModel.Settings.Local.GetString(GameCultureKey);
            // The cache is trusted only when it holds exactly two letters; otherwise the device
            // locale is used, falling back to "en".
            if (culture == null || culture.Length != 2)
            {
                culture = AppModel.Settings.Device == null
                              ? Assets.Dependencies.Helpers.DeviceManager.GetLocale()
                              : AppModel.Settings.Device.DeviceLocale;
                culture = !string.IsNullOrEmpty(culture) && culture.Length >= 2 ? culture.Substring(0, 2) : "en";
            }

            // Only five languages map to a specific culture; anything else becomes en-US.
            switch (culture.ToLower())
            {
                case "de":
                    culture = "de-DE";
                    break;
                case "es":
                    culture = "es-ES";
                    break;
                case "fr":
                    culture = "fr-FR";
                    break;
                case "it":
                    culture = "it-IT";
                    break;
                case "ru":
                    culture = "ru-RU";
                    break;
                default:
                    culture = "en-US";
                    break;
            }

            return new CultureInfo(culture);
        }
    }
}
