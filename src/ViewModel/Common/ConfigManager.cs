using Assets.Build;
using Assets.Dependencies.Helpers;
using Assets.Model;
using Assets.Model.Common.Settings;
using Assets.Model.Gameplay.Login;
using Assets.Model.Network.GameServer.Utils;
using Assets.ViewModel.Base.Common.Login;
using Assets.Views;

namespace Assets.ViewModel.Common
{
    /// <summary>
    /// Puts the scene's app config into the model's settings at start, and switches the auth
    /// server from the development popup.
    /// </summary>
    public class ConfigManager
    {
        private AppConfig _config;

        public void Apply(AppConfig config)
        {
            _config = config;
            var settings = AppModel.Settings;
            settings.AppBundleName = DeviceManager.GetBundleName();
            if (settings.Device == null)
                settings.Device = CreateDeviceData();
            var authUrl = config.AuthUrl;
            if (settings.AuthServer == null || settings.AuthServer.AuthUrl != authUrl)
            {
                var old = settings.AuthServer;
                settings.AuthServer = new AuthServerSettings(authUrl) { Credentials = old == null ? null : old.Credentials };
            }
            if (settings.GameServer == null)
                settings.GameServer = new GameServerSettings(BuildSettings.ClientVersion, settings.Device.DeviceLocale);
        }

        /// <summary>
        /// The index is the auth server's position in the config's list; the game restarts on it.
        /// </summary>
        public void ChangeAuthServer(int index)
        {
            _config.AuthUrl = _config.AuthUrls[index];
            Apply(_config);
            AppViewModel.Restart();
        }

        /// <summary>
        /// An account entered by hand in the development popup's force-login form.
        /// </summary>
        public class ForceLoginData
        {
            public string SocialId;
            public bool PassIsMd5;
            public string Password;
            public string AuthSecurityKey;
            public string Email;
            public int ClusterId;

            /// <summary>
            /// The login goes to the entered cluster; null without one.
            /// </summary>
            public LoginParams TryGetLoginParams()
            {
                return ClusterId > 0 ? LoginParams.Cluster(ClusterId) : null;
            }
        }

        public readonly ForceLoginData ForceLoginConfig = new ForceLoginData();

        /// <summary>
        /// True once the force-login account has been put into the auth settings.
        /// </summary>
        public bool ForceLoggedIn { get; private set; }

        /// <summary>
        /// Puts the force-login account into the auth settings when it names one (a numeric social
        /// id or an e-mail, and a password or an auth key); false when it names none.
        /// </summary>
        public bool ApplyForceLoginIfRequired()
        {
            var data = ForceLoginConfig;
            long socialId;
            var hasSocialId = long.TryParse(data.SocialId, out socialId);
            if (!hasSocialId && string.IsNullOrEmpty(data.Email))
                return false;
            if (string.IsNullOrEmpty(data.Password) && string.IsNullOrEmpty(data.AuthSecurityKey))
                return false;

            AppModel.Settings.AuthServer.Credentials = new AuthServerUserCredentials
            {
                SocialId = hasSocialId ? socialId : (long?)null,
                Email = string.IsNullOrEmpty(data.Email) ? null : data.Email,
                Password = string.IsNullOrEmpty(data.Password) ? null : data.PassIsMd5 ? data.Password : data.Password.GetMd5Hash(),
                AuthSecurityKey = string.IsNullOrEmpty(data.AuthSecurityKey) ? null : data.AuthSecurityKey,
                ClusterId = data.ClusterId > 0 ? data.ClusterId : (int?)null
            };
            ForceLoggedIn = true;
            return true;
        }

        private static DeviceData CreateDeviceData()
        {
            var os = DeviceManager.GetOperatingSystem() ?? string.Empty;
            return new DeviceData
            {
                DeviceType = os.StartsWith("iOS") ? DeviceOSId.iOs : os.StartsWith("Android") ? DeviceOSId.Android : DeviceOSId.None,
                OperatingSystem = os,
                Device = DeviceManager.GetModelFullName(),
                DeviceLocale = DeviceManager.GetLocale(),
                ApplicationClientName = DeviceManager.GetBundleName(),
                VersionCode = CurrentBundleVersion.Version,
                AppClientVersion = CurrentBundleVersion.Version
            };
        }
    }
}
