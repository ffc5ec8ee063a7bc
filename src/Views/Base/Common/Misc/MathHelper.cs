using System;

namespace Assets.Views.Base.Common.Misc
{
    /// <summary>
    /// Sign tests for amounts held as floating point, allowing for rounding error.
    /// </summary>
    public static class MathHelper
    {
        public const double Epsilon = 1e-6;

        public static bool IsZero(this double value)
        {
            return Math.Abs(value) < Epsilon;
        }

        public static bool IsGreaterThanZero(double value)
        {
            return value >= Epsilon;
        }
    }
}
