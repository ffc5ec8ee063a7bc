/*
 * Scale choice: Auto (0, the default), Sd or Hd.
 */
namespace Assets.Views.Common
{
    public enum PlatformScale
    {
        Auto,
        Sd,
        Hd
    }
}
