/*
 * Device OS ids with explicit values; None at 0 is the default.
 */
namespace Assets.Model.Common.Settings
{
    public enum DeviceOSId
    {
        None    = 0,
        iOs     = 1,
        Android = 2
    }
}
