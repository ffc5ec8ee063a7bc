/*
 * Formats a TimeSpan as a short list of the largest non-zero units (weeks, days, hours, minutes,
 * seconds) with localized labels, and formats a DateTime as day/month and time. Each display mode
 * caps how many units appear, and GetTime does all the assembly.
 */
namespace Assets.Model.Common.Misc
{
    using System;
    using System.Text;
    using Assets.Model.Common.Localization;

    public static class DateFormatHelper
    {
        private const int ShortFormatConst = 3;
        private const int FullFormatConst = 6;
        private const int WithoutSecondsFormatConst = 5;
        private const int ThreeValuesConst = 4;

        public static string GetDateTimeString(this TimeSpan time, DateFormatModes mode, bool shortFormat = false, bool shortLocalization = false)
        {
            switch (mode)
            {
                // The counts passed here leave room for one unit fewer than their value, because
                // GetTime starts counting at 1. For example, Full allows five units and Short
                // allows two. shortFormat switches to the padded colon layout, and
                // shortLocalization picks the _long label keys. Any unknown mode falls back to
                // TimeSpan.ToString.
                case DateFormatModes.Full:
                    return GetTime(6, time, shortFormat, shortLocalization);

                case DateFormatModes.WithoutSeconds:
                    return GetTime(5, time, shortFormat, shortLocalization);

                case DateFormatModes.Short:
                    return GetTime(3, time, shortFormat, shortLocalization);

                case DateFormatModes.ThreeValues:
                    return GetTime(4, time, shortFormat, shortLocalization);
            }
            return time.ToString();
        }

        public static string GetDateTimeString2(DateTime dateTime)
        {
            // The hour is not padded and the minute is. For example, 5 March 09:07 gives "5/3
            // 9:07".
            return string.Format("{0}/{1} {2}:{3:00}", new object[] { dateTime.Day, dateTime.Month, dateTime.Hour, dateTime.Minute });
        }

        private static string GetTime(int maxCount, TimeSpan time, bool colonFormat = false, bool isLongLocalizationStr = false)
        {
            string weeksLabel = Localizer.SafeLocalize(!isLongLocalizationStr ? "command_timeString_weeks" : "command_timeString_weeks_long");
            string daysLabel = Localizer.SafeLocalize(!isLongLocalizationStr ? "command_timeString_days" : "command_timeString_days_long");
            string hoursLabel = Localizer.SafeLocalize(!isLongLocalizationStr ? "command_timeString_hours" : "command_timeString_hours_long");
            string minutesLabel = Localizer.SafeLocalize(!isLongLocalizationStr ? "command_timeString_minutes" : "command_timeString_minutes_long");
            string secondsLabel = Localizer.SafeLocalize(!isLongLocalizationStr ? "command_timeString_seconds" : "command_timeString_seconds_long");
            // Days are split into whole weeks plus the remainder. For example, 17 days gives 2
            // weeks and 3 days.
            int weeks = time.Days / 7;
            int days = time.Days - (weeks * 7);
            int valuesCount = 1;
            string valueFormat = isLongLocalizationStr ? "{0} {1} " : "{0}{1} ";
            string paddedFormat = colonFormat ? "{0:00}{1} " : valueFormat;
            StringBuilder allTimeSb = new StringBuilder();
            if (weeks != 0)
            {
                // Weeks are always zero-padded and are appended without checking the unit cap.
                allTimeSb.Append(string.Format("{0:00}{1} ", weeks, weeksLabel));
                valuesCount++;
            }
            if ((days != 0) && (valuesCount != maxCount))
            {
                allTimeSb.Append(string.Format(valueFormat, days, daysLabel));
                valuesCount++;
            }
            if ((time.Hours != 0) && (valuesCount != maxCount))
            {
                allTimeSb.Append(string.Format(paddedFormat, time.Hours, colonFormat ? " :" : hoursLabel));
                valuesCount++;
            }
            // Minutes are also written when they are zero but hours and seconds are not, so the
            // layout does not skip from hours straight to seconds.
            if (((time.Minutes != 0) || ((time.Hours != 0) && (time.Seconds != 0))) && (valuesCount != maxCount))
            {
                string minutesSuffix = colonFormat ? " :" : minutesLabel;
                allTimeSb.Append(string.Format(paddedFormat, time.Minutes, minutesSuffix));
                valuesCount++;
            }
            // The colon layout always writes seconds, even past the cap. Seconds get the padded,
            // unlabeled form only when a larger unit is present.
            if ((((time.Seconds != 0) || (time == TimeSpan.Zero)) && (valuesCount != maxCount)) || colonFormat)
            {
                bool isColonSeconds = colonFormat && ((((weeks != 0) || (days != 0)) || (time.Hours != 0)) || (time.Minutes != 0));
                string secondsSuffix = isColonSeconds ? string.Empty : secondsLabel;
                allTimeSb.Append(string.Format(isColonSeconds ? "{0:00}{1} " : valueFormat, time.Seconds, secondsSuffix));
            }
            // Reached when every shown component is zero but the span is not, for example 500 ms,
            // which gives "0" followed by the seconds label.
            if (allTimeSb.Length == 0)
            {
                allTimeSb.Append(string.Format(valueFormat, 0, secondsLabel));
            }
            // An empty char array makes TrimEnd remove trailing whitespace, which drops the space
            // after the last unit.
            return allTimeSb.ToString().TrimEnd(new char[0]);
        }
    }
}
