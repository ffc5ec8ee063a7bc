/*
 * Parses JSON number text into int and long and writes numeric values with invariant formatting to
 * a TextBuffer or a StringBuilder. Integers use plain ToString, float and double use the
 * round-trip R format, and decimal uses G, so the output never depends on the current culture's
 * separators.
 */
using System;
using System.Globalization;
using System.Text;
using Base.Common.Buffers;

namespace Assets.Serialization.Json2.Contracts
{
    public static class NumberContract
    {
        /// <summary>
        /// Narrows CreateLong's result to int, so a fraction is truncated the same way; for
        /// example, "3.9" gives 3.
        /// </summary>
        public static int CreateInt(string s)
        {
            return (int)CreateLong(s);
        }

        /// <summary>
        /// Parses by hand, character by character: every character other than a sign or '.' adds ch
        /// - 48 as the next decimal digit, a sign anywhere sets the sign, and the first '.' ends
        /// parsing and drops the fraction. For example, "-12.7" builds 1, then 12, and returns -12;
        /// an empty string gives 0.
        /// </summary>
        public static long CreateLong(string s)
        {
            long value = 0L;
            bool negative = false;
            foreach (char ch in s)
            {
                switch (ch)
                {
                    case '+':
                        negative = false;
                        continue;
                    case '-':
                        negative = true;
                        continue;
                    case '.':
                        return negative ? -value : value;
                    default:
                        value *= 10L;
                        value += (int)ch - 48;
                        continue;
                }
            }
            return negative ? -value : value;
        }

        public static void WriteLong(TextBuffer json, object obj)
        {
            // Invariant info keeps the minus sign and the digits independent of the culture; obj
            // must implement IConvertible, or the cast throws.
            json.Append(((IConvertible)obj).ToString(NumberFormatInfo.InvariantInfo), 0, 0);
        }
        public static void WriteFloat(TextBuffer json, object obj)
        {
            // The R format keeps enough digits for the written text to parse back to the same
            // float or double.
            var str = ((IFormattable)obj).ToString("R", NumberFormatInfo.InvariantInfo);
            json.Append(str, 0, 0);
        }
        public static void WriteInt<T>(TextBuffer json, T obj)
        {
            json.Append(((IConvertible)obj).ToString(NumberFormatInfo.InvariantInfo)
                , 0, 0);
        }
        public static void WriteDouble<T>(TextBuffer json, T obj)
        {
            var str = ((IFormattable)obj).ToString("R", NumberFormatInfo.InvariantInfo);
            json.Append(str, 0, 0);
        }
        public static void WriteDecimal(TextBuffer json, decimal obj)
        {
            // G keeps the digits the decimal stores, including trailing zeros, so 1.50m is written
            // as 1.50.
            var str = ((IFormattable)obj).ToString("G",
                NumberFormatInfo.InvariantInfo);
            json.Append(str, 0, 0);
        }


        public static void WriteLongStr(StringBuilder json, object obj)
        {
            json.Append(((IConvertible)obj).ToString(NumberFormatInfo.InvariantInfo));
        }
        public static void WriteFloatStr(StringBuilder json, object obj)
        {
            var str = ((IFormattable)obj).ToString("R", NumberFormatInfo.InvariantInfo);
            json.Append(str);
        }
        public static void WriteIntStr<T>(StringBuilder json, T obj)
        {
            json.Append(((IConvertible)obj).ToString(NumberFormatInfo.InvariantInfo));
        }
        public static void WriteDoubleStr<T>(StringBuilder json, T obj)
        {
            var str = ((IFormattable)obj).ToString("R", NumberFormatInfo.InvariantInfo);
            json.Append(str);
        }
        public static void WriteDecimalStr(StringBuilder json, object decimalObj)
        {
            var obj = (decimal)decimalObj;
            var str = ((IFormattable)obj).ToString("G",
                NumberFormatInfo.InvariantInfo);
            json.Append(str);
        }


    }
}
