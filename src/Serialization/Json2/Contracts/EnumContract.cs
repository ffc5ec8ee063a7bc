/*
 * Converts enums to and from JSON: reading parses text with Enum.Parse, and writing emits the
 * numeric value rather than the name, to either a TextBuffer or a StringBuilder.
 */
using System;
using System.Text;
using Base.Common.Buffers;

namespace Assets.Serialization.Json2.Contracts
{
    public static class EnumContract
    {
        public static object CreateEnum(Type type, String value)
        {
            // Enum.Parse accepts either a member name or a numeric string, so the numbers written
            // below read back.
            return Enum.Parse(type, value);
        }

        /// <summary>
        /// Writes the enum's underlying number, not its name, whatever the enum's underlying
        /// integral type.
        /// </summary>
        public static void Write(TextBuffer json, object e)
        {
            json.Append(string.Format("{0:D}", e), 0, 0);
        }
        public static void WriteEnum(TextBuffer json, int e)
        {
            json.Append(e.ToString(), 0, 0);
        }
        public static void WriteEnumStr(StringBuilder json, object eObj)
        {
            var e = string.Format("{0:D}", eObj);
            json.Append(e.ToString());
        }
    }

}
