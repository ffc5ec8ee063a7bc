/*
 * A data object describing the device, OS, locale, build and identifiers, with each field bound to
 * a short JSON key by the Json attribute. DeviceType is the only non-string field; it holds a
 * DeviceOSId value. It has no logic, so any field not set stays null or at its type's default.
 */
using Assets.Serialization;

namespace Assets.Model.Common.Settings
{
    public class DeviceData
    {
        [Json("ot")] public DeviceOSId DeviceType;
        [Json("l")] public string DeviceLocale;
        [Json("os")] public string OperatingSystem;
        [Json("ov")] public string OsVersion;
        [Json("d")] public string Device;

        [Json("t")] public string PushNotificationsToken;

        [Json("bn")] public string ApplicationClientName;

        [Json("mp")] public string ModelAndProduct;
        [Json("al")] public string ApiLevel;
        [Json("iv")] public string IncrementalVersion;
        [Json("tc")] public string TexturesCompression;
        [Json("an")] public string AndroidId;
        [Json("vc")] public string VersionCode;

        [Json("ai")] public string AdvertiserIdentifier;
        [Json("vi")] public string VendorIdentifier;
        [Json("bt")] public string BuildTag;
        [Json("bv")] public string BuildVersion;
        [Json("cv")] public string AppClientVersion;
    }
}
