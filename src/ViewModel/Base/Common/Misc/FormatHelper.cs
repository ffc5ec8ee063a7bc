/*
 * Formats time spans, large counts and USD prices for display. GetDateTimeString passes the mode's
 * integer value as a part limit. GetTime then writes weeks, days, hours, minutes and seconds in
 * that order with localized unit labels. Its counter starts at 1, so at most one part fewer than
 * the limit appears.
 */
using Assets.Model.Common.Localization;
using System;
using System.Globalization;
using System.Text;
using Assets.Model.Base.Common.Misc;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Common.Misc
{
	public static class FormatHelper
	{
		public const string UsdFormat = "{0} USD";

		public static string GetDateTimeString(this TimeSpan time, DateFormatModes mode = DateFormatModes.Full, bool colonFormat = false, bool isLongLocalizationStr = false, bool ignoreWeeks = false, bool showEmptyValues = false)
		{
			return GetTime((int)mode, time, colonFormat, isLongLocalizationStr, ignoreWeeks, showEmptyValues);
		}

		private static string GetTime(int maxCount, TimeSpan time, bool colonFormat = false, bool isLongLocalizationStr = false, bool ignoreWeeks = false, bool showEmptyValues = false)
		{
			// Weeks take whole multiples of seven days unless ignoreWeeks is set. For example, 17
			// days becomes 2 weeks and 3 days, or 17 days when weeks are ignored.
			var weeks = ignoreWeeks ? 0 : time.Days / 7;
			var days = time.Days - weeks * 7;
			var itemsCount = 1;

			var format = !isLongLocalizationStr ? "{0}{1} " : "{0} {1} ";
			// Colon style applies only to spans shorter than a day. Longer spans fall back to unit
			// labels.
			colonFormat = colonFormat && weeks == 0 && days == 0;
			var colonStr = colonFormat ? "{0:00}{1} " : format;

			// With 6, the "a part was already written" clause can never fire, because the counter
			// peaks at 5 before seconds. Zero-valued parts are therefore skipped. With 1, every
			// part after the first written one appears even when it is zero.
			var minItemsCountToShow = (!showEmptyValues && !colonFormat) ? 6 : 1;
			string
				weeksStr = Localizer.SafeLocalize(!isLongLocalizationStr
					? "command_timeString_weeks"
					: "command_timeString_weeks_long"),
				daysStr =
					Localizer.SafeLocalize(!isLongLocalizationStr
						? "command_timeString_days"
						: "command_timeString_days_long"),
				hoursStr =
					!colonFormat
						? Localizer.SafeLocalize(!isLongLocalizationStr
							? "command_timeString_hours"
							: "command_timeString_hours_long")
						: " :",
				minutesStr =
					!colonFormat
						? Localizer.SafeLocalize(!isLongLocalizationStr
							? "command_timeString_minutes"
							: "command_timeString_minutes_long")
						: " :",
				secondsStr =
					Localizer.SafeLocalize(!isLongLocalizationStr
						? "command_timeString_seconds"
						: "command_timeString_seconds_long");

			if (colonFormat)
			{
				// Caps colon output at three parts: hours, minutes and seconds.
				maxCount = 4;
			}

			var stringBuilder = new StringBuilder();
			if (weeks != 0)
			{
				stringBuilder.Append(string.Format(colonStr, weeks, weeksStr));
				itemsCount++;
			}
			if ((days != 0)
				|| (itemsCount > minItemsCountToShow))
			{
				if (itemsCount != maxCount)
				{
					stringBuilder.Append(string.Format(colonStr, days, daysStr));
					itemsCount++;
				}
			}
			if ((time.Hours != 0) || (itemsCount > minItemsCountToShow))
			{
				if (itemsCount != maxCount)
				{
					stringBuilder.Append(string.Format(colonStr, time.Hours, hoursStr));
					itemsCount++;
				}
			}
			if (((time.Minutes != 0) || (itemsCount > minItemsCountToShow))
				&& (itemsCount != maxCount))
			{
				stringBuilder.Append(string.Format(colonStr, time.Minutes, minutesStr));
				itemsCount++;
			}

			// Reached when nothing above seconds was written. Seconds are then shown alone, so a
			// zero span still prints its zero-seconds part.
			if (itemsCount == 1)
			{
				return (string.Format(format, time.Seconds, secondsStr)).TrimEnd();
			}

			if (((time.Seconds != 0)
					|| (itemsCount >= minItemsCountToShow))
				&& (itemsCount < maxCount))
			{
				stringBuilder.Append(string.Format(colonStr, time.Seconds,
					!colonFormat ? secondsStr : string.Empty));
			}

			// Strips leading zeros left by the two-digit colon format. For example, 2h 3m 7s in
			// colon style becomes "2 : 03 : 07".
			return (stringBuilder.ToString()).TrimStart('0').TrimEnd();
		}

		public static string FormatNumber(double count, int rangeValue = 10000)
		{
			// Values at or above the threshold are divided by 1000 and shown with at most one
			// decimal plus the localized suffix, so 12345 gives 12.3 with the current culture's
			// separator. Smaller values print with invariant culture.
			return (count >= rangeValue) ? string.Format("{0:#.#}{1}", count / 1000.0, Localizer.Instance.Localize("command-shortening-thousand")) : count.ToString(CultureInfo.InvariantCulture);
		}

		public static string PriceInUsd(double price)
		{
			return string.Format(UsdFormat, price);
		}
	}
}
