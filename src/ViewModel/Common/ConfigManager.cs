using Assets.Dependencies.Helpers;
using Assets.Model;
using Assets.Model.Common.Settings;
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
                settings.GameServer = new GameServerSettings(CurrentBundleVersion.Version, settings.Device.DeviceLocale);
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
