/*
 * Reads and writes Guids as JSON strings, accepting either the text form or Base64 on input.
 */
using System;
using System.Text;
using Base.Common.Buffers;

namespace Assets.Serialization.Json2.Contracts
{
    public static class GuidContract
    {
        public static Guid CreateGuid(string s)
        {
            // Text longer than 30 characters, such as the 36-character hyphenated form, is parsed
            // as text; shorter text is decoded as Base64 of the 16 bytes, which is 24 characters.
            return s.Length > 30 ? new Guid(s) : new Guid(Convert.FromBase64String(s));
        }

        public static void Write(TextBuffer json, Guid g)
        {
            StringContract.WriteFast(json, g.ToString());
        }
        public static void WriteStr(StringBuilder json, object guidObj)
        {
            var g = (Guid)guidObj;
            StringContract.WriteFastStr(json, g.ToString());
        }


    }
}
