/*
 * Image sizes valued 0 to 2; Original is 0 and the default.
 */
namespace Assets.Views.Common.Utils
{
    public enum ImageSizeType
    {
        Original = 0x0,
        Medium = 0x1,
        Big = 0x2,
    }
}
