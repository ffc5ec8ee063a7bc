/*
 * Lists kinds of network connection as integer codes. Negative values mean an error or no
 * connection, and no member uses 15.
 */
namespace Assets.Dependencies.Helpers
{
    public enum NetworkState
    {
        Error = -2,
        NotConnected = -1,
        Mobile = 0,
        Wifi = 1,
        MobileMms = 2,
        MobileSupl = 3,
        MobileDun = 4,
        MobileHipri = 5,
        Wimax = 6,
        Bluetooth = 7,
        Dummy = 8,
        Ethernet = 9,
        MobileFota = 10,
        MobileIms = 11,
        MobileCbs = 12,
        WifiP2P = 13,
        MobileIa = 14,
        Proxy = 16
    }
}
