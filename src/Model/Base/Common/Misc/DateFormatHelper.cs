/*
 * Formats a TimeSpan as localized units from weeks down to seconds. The mode limits how many units
 * appear. GetDateTimeString turns the mode into a limit, and GetTime walks the units from largest
 * to smallest. It adds each non-zero unit while the limit allows, then trims the trailing space.
 */
using System;
using System.Text;

using Assets.Model.Common.Localization;

namespace Assets.Model.Base.Common.Misc
{
    public static class DateFormatHelper
    {
        /// <summary>
        /// Each constant is one more than the number of units GetTime may write, because counter
        /// starts at 1 and a unit is added only while counter differs from the constant. So Short
        /// allows two units, ThreeValues three, WithoutSeconds four and Full five. Weeks are exempt
        /// from the check, and so are seconds in colon format.
        /// </summary>
        private const int ShortFormatConst = 3;
        private const int FullFormatConst = 6;
        private const int WithoutSecondsFormatConst = 5;
        private const int ThreeValuesConst = 4;

        /// <summary>
        /// shortFormat is passed on as GetTime's colon style, and shortLocalization selects the
        /// long localization keys, which put a space between number and unit. Any unlisted mode
        /// falls back to TimeSpan.ToString.
        /// </summary>
        public static string GetDateTimeString(TimeSpan time, DateFormatModes mode,
                                               bool shortFormat = false, bool shortLocalization = false, bool ignoreWeeks = false, bool showEmptyValues = false)
        {
            switch (mode)
            {
                case DateFormatModes.Full:
                    return GetTime(FullFormatConst, time, shortFormat, shortLocalization, ignoreWeeks, showEmptyValues);

                case DateFormatModes.WithoutSeconds:
                    return GetTime(WithoutSecondsFormatConst, time, shortFormat, shortLocalization, ignoreWeeks, showEmptyValues);

                case DateFormatModes.Short:
                    return GetTime(ShortFormatConst, time, shortFormat, shortLocalization, ignoreWeeks, showEmptyValues);

                case DateFormatModes.ThreeValues:
                    return GetTime(ThreeValuesConst, time, shortFormat, shortLocalization, ignoreWeeks, showEmptyValues);

                default:
                    return time.ToString();
            }
        }

        private static string GetTime(int maxCount, TimeSpan time,
                                      bool colonFormat = false, bool isLongLocalizationStr = false, bool ignoreWeeks = false, bool showEmptyValues = false)
        {
            // The order weeks, days, hours, minutes, seconds matters, because the code below reads
            // the labels by index.
            string[] keys =
            {
                Localizer.SafeLocalize(
                    isLongLocalizationStr
                        ? "command_timeString_weeks_long"
                        : "command_timeString_weeks"),
                Localizer.SafeLocalize(
                    isLongLocalizationStr
                        ? "command_timeString_days_long"
                        : "command_timeString_days"),
                Localizer.SafeLocalize(
                    isLongLocalizationStr
                        ? "command_timeString_hours_long"
                        : "command_timeString_hours"),
                Localizer.SafeLocalize(
                    isLongLocalizationStr
                        ? "command_timeString_minutes_long"
                        : "command_timeString_minutes"),
                Localizer.SafeLocalize(
                    isLongLocalizationStr
                        ? "command_timeString_seconds_long"
                        : "command_timeString_seconds")
            };

            // Weeks are split out of Days unless ignoreWeeks is set, and days then keeps the
            // remainder. Example: 17 days gives 2 weeks and 3 days, or 17 days with ignoreWeeks.
            int weeks = ignoreWeeks ? 0 : time.Days / 7;
            int days = time.Days - (weeks * 7);
            int counter = 1;
            // Colon style pads each number to two digits. Days always use the plain format, so
            // they are never padded.
            string noColonFormat = isLongLocalizationStr ? "{0} {1} " : "{0}{1} ";
            string anyFormat = colonFormat ? "{0:00}{1} " : noColonFormat;

            var result = new StringBuilder();
            if (weeks != 0)
            {
                result.Append(string.Format(anyFormat, weeks, keys[0]));
                counter++;
            }
            // showEmptyValues writes a zero unit only after a larger unit has been written
            // (counter > 1). Leading zero units are skipped, while zeros between non-zero units
            // are kept.
            if (days != 0 || (showEmptyValues && counter > 1))
            {
                if (counter != maxCount)
                {
                    result.Append(string.Format(noColonFormat, days, keys[1]));
                    counter++;
                }
            }
            if (time.Hours != 0 || (showEmptyValues && counter > 1))
            {
                if (counter != maxCount)
                {
                    // In colon style, hours and minutes are followed by " :" instead of their unit
                    // label.
                    result.Append(string.Format(anyFormat, time.Hours, (colonFormat ? " :" : keys[2])));
                    counter++;
                }
            }
            if (time.Minutes != 0 || (showEmptyValues && counter > 1))
            {
                if (counter != maxCount)
                {
                    string typeStr = colonFormat ? " :" : keys[3];
                    result.Append(string.Format(anyFormat, time.Minutes, typeStr));
                    counter++;
                }
            }
            // Seconds are written when they are non-zero, or the whole span is zero, and the limit
            // still has room. Colon style always writes seconds, even past the limit.
            if (((time.Seconds != 0) || (time == TimeSpan.Zero)) && (counter != maxCount) || colonFormat)
            {
                // In colon style, seconds lose their label only when a larger unit was written, so
                // a span of seconds alone keeps the seconds label. Example: 1 h 5 min 7 s in colon
                // style gives "01 : 05 : 07".
                bool needColon = colonFormat && (weeks != 0 || days != 0 || time.Hours != 0 || time.Minutes != 0);
                string typeStr = needColon ? string.Empty : keys[4];
                result.Append(
                    string.Format(
                        needColon ? "{0:00}{1} " : noColonFormat,
                        time.Seconds,
                        typeStr));
            }

            // Covers spans with nothing to show, such as 500 milliseconds: the seconds are 0 but
            // the span is not zero, so no unit was written and this fallback adds a zero seconds
            // value.
            if (result.Length == 0)
            {
                result.Append(
                    string.Format(noColonFormat, 0, keys[4]));
            }

            // Every fragment format ends with a space; TrimEnd removes the last one.
            return result.ToString().TrimEnd();
        }
    }
}
