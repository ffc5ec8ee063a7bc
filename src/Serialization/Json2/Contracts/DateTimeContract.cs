/*
 * Converts DateTime to and from whole milliseconds counted from Date1970, and TimeSpan to and from
 * its tick count, with both TextBuffer and StringBuilder output.
 */
using System;
using System.Text;
using Base.Common.Buffers;

namespace Assets.Serialization.Json2.Contracts
{
    public static class DateTimeContract
    {
        /// <summary>
        /// DateTime subtraction ignores DateTimeKind, so local and UTC values are both measured
        /// from this epoch as written, with no time-zone conversion.
        /// </summary>
        static readonly DateTime Date1970 = new DateTime(1970, 1, 1);

        #region Create

        /// <summary>
        /// The number is in milliseconds, not ticks. For example, 1000
        /// gives 1970-01-01 00:00:01.
        /// </summary>
        public static DateTime CreateDateTime(string value)
        {
            long milliseconds = NumberContract.CreateLong(value);
            return Date1970 + TimeSpan.FromMilliseconds(milliseconds);
        }

        public static TimeSpan CreateTimeSpan(string value)
        {
            return new TimeSpan(NumberContract.CreateLong(value));
        }

        #endregion

        #region Write

        public static void Write (TextBuffer json, DateTime dateTime)
        {
            // The cast truncates toward zero, so 1.9 ms after the epoch writes 1, and earlier
            // values give negative numbers.
            long milliseconds = (long)(dateTime - Date1970).TotalMilliseconds;
            json.Append(milliseconds.ToString(), 0, 0);
        }

        public static void WriteStr (StringBuilder json, object dateTimeObj)
        {
            DateTime dateTime = (DateTime)dateTimeObj;
            long milliseconds = (long)(dateTime - Date1970).TotalMilliseconds;
            json.Append(milliseconds.ToString());
        }

        public static void WriteTimeSpan (TextBuffer json, TimeSpan timeSpan)
        {
            // A TimeSpan is written in 100 ns ticks, not milliseconds, so one second writes
            // 10000000; CreateTimeSpan reads ticks back.
            NumberContract.WriteLong(json, timeSpan.Ticks);
        }

        public static void WriteTimeSpanStr (StringBuilder json, object timeSpanObj)
        {
            TimeSpan timeSpan = (TimeSpan)timeSpanObj;
            NumberContract.WriteLongStr(json, timeSpan.Ticks);
        }

        #endregion
    }
}
