/*
 * Whether scaling keeps the original aspect ratio; IgnoreOriginalRatio is 0.
 */
namespace Assets.Views.Common.Utils
{
    public enum ScaleType
    {
        IgnoreOriginalRatio,
        SaveRatio
    }
}
