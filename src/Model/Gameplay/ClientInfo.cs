/*
 * Describes the running client to the server: platform, OS version, device name and locale, app
 * version, revision and bundle name, all gathered in the constructor.
 */
using Assets.Model.Common;
using Assets.Model.Common.Settings;
using Assets.Dependencies.Helpers;
using Assets.Serialization;

namespace Assets.Model.Gameplay
{
    public class ClientInfo
    {
        [Json("i")] public PlatformId PlatformId;
        [Json("v")] public string PlatformVersion;
        [Json("n")] public string DeviceName;
        [Json("a")] public string DeviceAdvertisingId;
        [Json("l")] public string DeviceLocale;
        [Json("c")] public string ClientVersion;
        [Json("r")] public long ClientRevision;
        [Json("b")] public string ApplicationClientName;

        public ClientInfo(DeviceData device, string urlParams)
        {
            // Only iOS and Android are mapped; any other device type leaves PlatformId at its enum
            // default.
            if (device.DeviceType == DeviceOSId.iOs)
            {
                PlatformId = PlatformId.iOS;
            }
            else if (device.DeviceType == DeviceOSId.Android)
            {
                PlatformId = PlatformId.Android;
            }

            PlatformVersion = device.OsVersion;

            DeviceName = device.Device;
            // The advertising id field takes the urlParams argument as given.
            DeviceAdvertisingId = urlParams;
            DeviceLocale = DeviceManager.GetLocale();
            ClientVersion = CurrentBundleVersion.Version;
            // Revision is 0 when no current revision is available.
            ClientRevision = SvnRev.Current == null ? 0 : SvnRev.Current.Revision;
            ApplicationClientName = DeviceManager.GetBundleName();
        }
    }
}
