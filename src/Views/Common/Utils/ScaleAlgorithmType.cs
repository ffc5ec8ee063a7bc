/*
 * Scaling filter choice: Point (0, the default) or Bilinear.
 */
namespace Assets.Views.Common.Utils
{
    public enum ScaleAlgorithmType
    {
        Point,
        Bilinear
    }
}
