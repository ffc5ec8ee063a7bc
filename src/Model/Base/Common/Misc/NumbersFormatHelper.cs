/*
 * Formats a count for display, abbreviating it to thousands with a localized suffix once it
 * reaches a threshold chosen by the caller.
 */
using System;
using System.Globalization;
using Assets.Model.Common.Localization;

namespace Assets.Model.Base.Common.Misc
{
    #region NumbersFormatHelper
    public static class NumbersFormatHelper
    {
        //------------------------------------------------
        public static string FormatNumber(double count, int rangeValue)
        {
            // The scale is 1000 whatever rangeValue is, and #.# drops trailing zeros, so 1500
            // gives 1.5 and 2000 gives 2.
            string formated = count >= rangeValue ? String.Format("{0:#.#}{1}", count / 1000d, Localizer.Instance.Localize("command-shortening-thousand")) : count.ToString(CultureInfo.InvariantCulture);

            return formated;
        }
    }
    #endregion // NumbersFormatHelper
}
