/*
 * Writes the JSON literal null to either a TextBuffer or a StringBuilder.
 */
using System.Text;
using Base.Common.Buffers;

namespace Assets.Serialization.Json2.Contracts
{
    public static class NullContract
    {
        public static void  Write(TextBuffer json)
        {
            json.Append("null", 0, 0);
        }
        public static void WriteStr(StringBuilder json)
        {
            json.Append("null");
        }
    }
}
