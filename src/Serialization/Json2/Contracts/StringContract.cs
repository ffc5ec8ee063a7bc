/*
 * Converts parsed string values into string, char, char array and TextBuffer, and writes those
 * same types out as double-quoted JSON strings. Each writer has two forms: one appends to a
 * TextBuffer, and one with the Str suffix takes an object, casts it and appends to a
 * StringBuilder. The escaping writers all use one scheme. They track runs of characters that need
 * no escape and copy each run with a single ranged Append. Between runs they emit a backslash
 * sequence for each special character. WriteFast and WriteFastStr skip that scan and only wrap the
 * text in quotes.
 */
using System.Text;
using Assets.Serialization.Json2.Writers;
using System.Runtime.CompilerServices;
using Base.Common.Buffers;
using Assets.Serialization.Json2.Readers;

namespace Assets.Serialization.Json2.Contracts
{
    public static class StringContract
    {
        /// <summary>
        /// This is a plain cast, so a non-string value throws InvalidCastException and null comes
        /// back as null.
        /// </summary>
        public static string  CreateString(object v)
        {
            return (string) v;
        }

        /// <summary>
        /// Keeps only the first character of the parsed string, so "xy" gives 'x'; an empty string
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static char  CreateChar(object v)
        {
            var s = (string)v;
            return s[0];
        }

        /// <summary>
        /// Returns a new array holding the string's characters, so changes to the array leave the
        /// source string as it was.
        /// </summary>
        public static char[] CreateCharArray(object v)
        {
            var s = (string)v;
            return s.ToCharArray();
        }

        public static TextBuffer CreateTextBuffer(object v)
        {
            var s = (string)v;
            return new TextBuffer(s);
        }

        /// <summary>
        /// ObjectContract.Write uses this for property names, so the name goes between the quotes
        /// exactly as given, with no quote or backslash escaped.
        /// </summary>
        public static void WriteFast(TextBuffer json, string s)
        {
            //do not escape for speed.
            json.Append('"');
            json.Append(s);
            json.Append('"');
        }

        /// <summary>
        /// The eight listed control characters become a backslash plus a letter or digit, a quote
        /// or backslash gets a leading backslash, and any other character is copied. The output is
        /// always three or four characters, for example '\n' gives a quote, backslash, 'n' and a
        /// quote.
        /// </summary>
        public static void WriteChar(TextBuffer json, char c)
        {
            json.Append('"');
            switch (c)
            {
                case '\0':
                    json.Append("\\0");
                    break;
                case '\a':
                    json.Append("\\a");
                    break;
                case '\b':
                    json.Append("\\b");
                    break;
                case '\f':
                    json.Append("\\f");
                    break;
                case '\n':
                    json.Append("\\n");
                    break;
                case '\r':
                    json.Append("\\r");
                    break;
                case '\t':
                    json.Append("\\t");
                    break;
                case '\v':
                    json.Append("\\v");
                    break;
                case '"':
                    json.Append("\\\"");
                    break;
                case '\\':
                    json.Append("\\\\");
                    break;
                default:
                    json.Append(c);
                    break;
            }
            json.Append('"');
        }

        /// <summary>
        /// Only the characters named in the switch are escaped; every other character, including
        /// other control characters, is copied unchanged.
        /// </summary>
        public static void WriteTextBuffer(TextBuffer json, TextBuffer buf)
        {
            json.Append('"');
            // k is the start index of the current run of plain characters, or -1 while no run is
            // open.
            var k = -1;
            for (int j = buf.Length, i = 0; i < j; i++)
            {
                var c = buf[i];
                // v stays null for a quote or backslash, and the else branch below turns that into
                // a backslash followed by the character itself.
                string v = null;
                switch (c)
                {
                    case '\0':
                        v = "\\0";
                        break;
                    case '\a':
                        v = "\\a";
                        break;
                    case '\b':
                        v = "\\b";
                        break;
                    case '\f':
                        v = "\\f";
                        break;
                    case '\n':
                        v = "\\n";
                        break;
                    case '\r':
                        v = "\\r";
                        break;
                    case '\t':
                        v = "\\t";
                        break;
                    case '\v':
                        v = "\\v";
                        break;
                    case '"':
                        break;
                    case '\\':
                        break;
                    default:
                        // A plain character opens a run only if none is open. The continue skips
                        // the flush below, so a run grows without any Append calls.
                        if (k == -1)
                            k = i;
                        continue;
                }
                // The pending run is flushed before the escape so output order matches input
                // order. For "ab\n" the newline at i=2 with k=0 copies 2 characters from index 0,
                // then appends the escape.
                if (k != -1)
                {
                    json.Append(buf, k, i - k);
                    k = -1;
                }
                if (v != null)
                    json.Append(v);
                else
                {
                    json.Append('\\');
                    json.Append(c);
                }
            }
            // A run that reaches the end is still pending when the loop exits. For "x\ty", the tab
            // flushes "x", 'y' opens k=2, and this copies 3-2=1 character.
            if (k != -1)
            {
                json.Append(buf, k, buf.Length - k);
            }
            json.Append('"');
        }

        /// <summary>
        /// Runs the same scan as WriteTextBuffer over a char array; an empty array writes just two
        /// quotes.
        /// </summary>
        public static void WriteCharArray(TextBuffer json, char[] a)
        {
            json.Append('"');
            var k = -1;
            for (int j = a.Length, i = 0; i < j; i++)
            {
                var c = a[i];
                string v = null;
                switch (c)
                {
                    case '\0':
                        v = "\\0";
                        break;
                    case '\a':
                        v = "\\a";
                        break;
                    case '\b':
                        v = "\\b";
                        break;
                    case '\f':
                        v = "\\f";
                        break;
                    case '\n':
                        v = "\\n";
                        break;
                    case '\r':
                        v = "\\r";
                        break;
                    case '\t':
                        v = "\\t";
                        break;
                    case '\v':
                        v = "\\v";
                        break;
                    case '"':
                        break;
                    case '\\':
                        break;
                    default:
                        if (k == -1)
                            k = i;
                        continue;
                }
                if (k != -1)
                {
                    json.Append(a, k, i - k);
                    k = -1;
                }
                if (v != null)
                    json.Append(v);
                else
                {
                    json.Append('\\');
                    json.Append(c);
                }
            }
            if (k != -1)
            {
                json.Append(a, k, a.Length - k);
            }
            json.Append('"');
        }


        /// <summary>
        /// Runs the same scan over a string. For a"b, 'a' opens k=0 and the quote at i=1 flushes 1
        /// character and writes a backslash and a quote. Then 'b' opens k=2, and the tail copies
        /// l-k=1 character.
        /// </summary>
        public static void WriteString(TextBuffer json, string s)
        {
            json.Append('"');
            var k = -1;
            var l = s.Length;
            for (var i = 0; i < l; i++)
            {
                var c = s[i];
                string v = null;
                switch (c)
                {
                    case '\0':
                        v = "\\0";
                        break;
                    case '\a':
                        v = "\\a";
                        break;
                    case '\b':
                        v = "\\b";
                        break;
                    case '\f':
                        v = "\\f";
                        break;
                    case '\n':
                        v = "\\n";
                        break;
                    case '\r':
                        v = "\\r";
                        break;
                    case '\t':
                        v = "\\t";
                        break;
                    case '\v':
                        v = "\\v";
                        break;
                    case '"':
                        break;
                    case '\\':
                        break;
                    default:
                        if (k == -1)
                            k = i;
                        continue;
                }
                if (k != -1)
                {
                    json.Append(s, k, i - k);
                    k = -1;
                }
                if (v != null)
                    json.Append(v);
                else
                {
                    json.Append('\\');
                    json.Append(c);
                }
            }
            if (k != -1)
            {
                json.Append(s, k, l - k);
            }
            json.Append('"');
        }


        /// <summary>
        /// This is the StringBuilder form of WriteFast and likewise writes s with no escaping.
        /// </summary>
        public static void WriteFastStr(StringBuilder json, string s)
        {
            //do not escape for speed.
            json.Append('"');
            json.Append(s);
            json.Append('"');
        }

        public static void WriteCharStr(StringBuilder json,  object cObj)
        {
            // Unboxing requires a boxed char; any other boxed type throws InvalidCastException.
            char c = (char)cObj;
            json.Append('"');
            switch (c)
            {
                case '\0':
                    json.Append("\\0");
                    break;
                case '\a':
                    json.Append("\\a");
                    break;
                case '\b':
                    json.Append("\\b");
                    break;
                case '\f':
                    json.Append("\\f");
                    break;
                case '\n':
                    json.Append("\\n");
                    break;
                case '\r':
                    json.Append("\\r");
                    break;
                case '\t':
                    json.Append("\\t");
                    break;
                case '\v':
                    json.Append("\\v");
                    break;
                case '"':
                    json.Append("\\\"");
                    break;
                case '\\':
                    json.Append("\\\\");
                    break;
                default:
                    json.Append(c);
                    break;
            }
            json.Append('"');
        }

        public static void WriteTextBufferStr(StringBuilder json, object bufObj)
        {
            // The as cast turns any argument that is not a TextBuffer into null, and reading
            // buf.Length then throws NullReferenceException.
            var buf = bufObj as TextBuffer;
            json.Append('"');
            var k = -1;
            for (int j = buf.Length, i = 0; i < j; i++)
            {
                var c = buf[i];
                string v = null;
                switch (c)
                {
                    case '\0':
                        v = "\\0";
                        break;
                    case '\a':
                        v = "\\a";
                        break;
                    case '\b':
                        v = "\\b";
                        break;
                    case '\f':
                        v = "\\f";
                        break;
                    case '\n':
                        v = "\\n";
                        break;
                    case '\r':
                        v = "\\r";
                        break;
                    case '\t':
                        v = "\\t";
                        break;
                    case '\v':
                        v = "\\v";
                        break;
                    case '"':
                        break;
                    case '\\':
                        break;
                    default:
                        if (k == -1)
                            k = i;
                        continue;
                }
                if (k != -1)
                {
                    // The destination here is a StringBuilder, so each run is copied out through
                    // the buffer's own AppendTo with the same start and length.
                    buf.AppendTo(json, k, i - k);
                    k = -1;
                }
                if (v != null)
                    json.Append(v);
                else
                {
                    json.Append('\\');
                    json.Append(c);
                }
            }
            if (k != -1)
            {
                buf.AppendTo(json, k, buf.Length - k);
            }
            json.Append('"');
        }

        public static void WriteCharArrayStr(StringBuilder json, object charArrayObj)
        {
            // As in WriteTextBufferStr, an argument that is not a char[] becomes null and fails
            // when Length is read.
            var arr = charArrayObj as char[];
            json.Append('"');
            var k = -1;
            for (int j = arr.Length, i = 0; i < j; i++)
            {
                var c = arr[i];
                string v = null;
                switch (c)
                {
                    case '\0':
                        v = "\\0";
                        break;
                    case '\a':
                        v = "\\a";
                        break;
                    case '\b':
                        v = "\\b";
                        break;
                    case '\f':
                        v = "\\f";
                        break;
                    case '\n':
                        v = "\\n";
                        break;
                    case '\r':
                        v = "\\r";
                        break;
                    case '\t':
                        v = "\\t";
                        break;
                    case '\v':
                        v = "\\v";
                        break;
                    case '"':
                        break;
                    case '\\':
                        break;
                    default:
                        if (k == -1)
                            k = i;
                        continue;
                }
                if (k != -1)
                {
                    // Each run of plain characters is copied straight from the array with one
                    // ranged Append.
                    json.Append(arr, k, i - k);
                    k = -1;
                }
                if (v != null)
                    json.Append(v);
                else
                {
                    json.Append('\\');
                    json.Append(c);
                }
            }
            if (k != -1)
            {
                json.Append(arr, k, arr.Length - k);
            }
            json.Append('"');
        }

        public static void WriteStringStr(StringBuilder json, object sObj)
        {
            // A non-string argument becomes null here and fails when Length is read.
            var s = sObj as string;
            json.Append('"');
            var k = -1;
            var l = s.Length;
            for (var i = 0; i < l; i++)
            {
                var c = s[i];
                string v = null;
                switch (c)
                {
                    case '\0':
                        v = "\\0";
                        break;
                    case '\a':
                        v = "\\a";
                        break;
                    case '\b':
                        v = "\\b";
                        break;
                    case '\f':
                        v = "\\f";
                        break;
                    case '\n':
                        v = "\\n";
                        break;
                    case '\r':
                        v = "\\r";
                        break;
                    case '\t':
                        v = "\\t";
                        break;
                    case '\v':
                        v = "\\v";
                        break;
                    case '"':
                        break;
                    case '\\':
                        break;
                    default:
                        if (k == -1)
                            k = i;
                        continue;
                }
                if (k != -1)
                {
                    // The run is copied straight from s with the ranged Append overload.
                    json.Append(s, k, i - k);
                    k = -1;
                }
                if (v != null)
                    json.Append(v);
                else
                {
                    json.Append('\\');
                    json.Append(c);
                }
            }
            if (k != -1)
            {
                json.Append(s, k, l - k);
            }
            json.Append('"');
        }
    }
}
