/*
 * Formats numbers for display: values below 10,000 print in full using invariant culture, and
 * larger ones print in thousands with a K suffix.
 */
using System.Globalization;

namespace Assets.Model.Common.Misc
{
    public static class NumbersFormatHelper
    {
        private const double Thousands = 1e3;
        private const double TenThousands = 1e4;

        public static string FormatNumber(double num)
        {
            if(num < TenThousands)
                return num.ToString(CultureInfo.InvariantCulture);

            // For example, 12500 gives "12.5K". string.Format uses the current culture here, so
            // the decimal separator can differ from the invariant output above.
            double thousands = num/Thousands;
            return string.Format("{0}K", thousands);
        }

        public static string FormatNumber(int num)
        {
            return FormatNumber((double) num);
        }

        public static string FormatNumber(float num)
        {
            return FormatNumber((double)num);
        }
    }
}
