/*
 * Reads JSON text from a TextBuffer through one cursor, _pos, which every method moves forward in
 * place. Parse builds a plain object tree, and Skip only moves past one value. NextToken skips
 * whitespace and consumes the first character of the next token, so each type reader starts just
 * after that character. ParseValue and SkipValue choose a reader by token and recurse through
 * arrays and objects. Numbers come back as raw text, arrays as ArrayList, objects as key/value
 * pair lists, and literals as bool or null; string and number text is gathered in one shared
 * StringBuilder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Base.Common.Buffers;

namespace Assets.Serialization.Json2.Readers
{
    public class JsonReaderT
    {
        private readonly TextBuffer _json;
        private readonly int _length;
        private readonly StringBuilder _sb = new StringBuilder();
        /// <summary>
        /// Index of the next unread character; after a value is read it sits just past that value,
        /// so a second Parse call reads the following value.
        /// </summary>
        private int _pos;

        public JsonReaderT(TextBuffer json, int pos = 0)
        {
            _json = json;
            // A null buffer gives length 0, so Parse returns null and Skip does nothing.
            _length = _json == null ? 0 : _json.Length;
            _pos = pos;
        }

        private char Read(int pos)
        {
            return _json[pos];
        }

        private void StrAppend(int pos, int count)
        {
            _json.AppendTo(_sb, pos, count);
        }

        public object Parse()
        {
            // Null is returned both for text that is empty or whitespace from _pos on and for a
            // literal null.
            if (IsNullOrEmpty())
            {
                return null;
            }
            return ParseValue();
        }

        public void Skip()
        {
            if (IsNullOrEmpty())
            {
                return;
            }
            SkipValue();
        }

        private bool IsNullOrEmpty()
        {
            // Looks ahead without moving _pos: true only if every remaining character is a space,
            // tab, LF or CR; any other character, control characters included, gives false.
            for (int i = _pos; i < _length; ++i)
            {
                char c = Read(i);
                if (c <= 32)
                {
                    if (c == 32 || c == '\t' || c == '\n' || c == '\r')
                    {
                        continue;
                    }
                    return false;
                }
                return false;
            }
            return true;
        }

        private object ParseValue()
        {
            return ParseValue(NextToken());
        }

        private object ParseValue(JsonToken token)
        {
            switch (token)
            {
                case JsonToken.Number:
                    return ParseNumber();
                case JsonToken.String:
                    return ParseString();
                case JsonToken.CurlyOpen:
                    return ParseObject();
                case JsonToken.SquaredOpen:
                    return ParseArray();
                case JsonToken.True:
                    return true;
                case JsonToken.False:
                    return false;
                case JsonToken.Null:
                    return null;
                default:
                    throw new Json2Exception("Unrecognized JSON token at index " + _pos, null);
            }
        }

        private void SkipValue()
        {
            SkipValue(NextToken());
        }

        private void SkipValue(JsonToken token)
        {
            switch (token)
            {
                case JsonToken.Number:
                    SkipNumber();
                    break;
                case JsonToken.String:
                    SkipString();
                    break;
                case JsonToken.CurlyOpen:
                    SkipObject();
                    break;
                case JsonToken.SquaredOpen:
                    SkipArray();
                    break;
                case JsonToken.True:
                    break;
                case JsonToken.False:
                    break;
                case JsonToken.Null:
                    break;
                default:
                    throw new Json2Exception("Unrecognized JSON token at index " + _pos, null);
            }
        }

        private JsonToken NextToken()
        {
            char ch;
            if (_pos == _length)
            {
                throw new Json2Exception("Reached end of JSON text unexpectedly", null);
            }
            while (true)
            {
                ch = Read(_pos);
                // Control characters other than the four whitespace ones also leave this loop,
                // match no token case below and end in the error at the bottom.
                if (ch > 32)
                {
                    break;
                }
                switch (ch)
                {
                    case ' ':
                    case '\t':
                    case '\n':
                    case '\r':
                        if (++_pos == _length)
                        {
                            throw new Json2Exception("Reached end of JSON text unexpectedly", null);
                        }
                        continue;
                }
                break;
            }

            // Consumes the token's first character: the opening quote for strings, or the first
            // digit or sign for numbers, which ParseNumber recovers as _pos - 1.
            _pos++;

            switch (ch)
            {
                case '{':
                    return JsonToken.CurlyOpen;
                case '}':
                    return JsonToken.CurlyClose;
                case '[':
                    return JsonToken.SquaredOpen;
                case ']':
                    return JsonToken.SquaredClose;
                case ',':
                    return JsonToken.Comma;
                case '"':
                    return JsonToken.String;
                case 'f':
                    // The rest of the word is checked only if enough characters remain, e.g. for
                    // "false" at index 10 _pos is 11 and 4 more are needed; _pos moves past the
                    // word only on a full match, so "fals" falls to the error.
                    if (_length - _pos >= 4 && Read(_pos) == 'a' && Read(_pos + 1) == 'l' && Read(_pos + 2) == 's' && Read(_pos + 3) == 'e')
                    {
                        _pos += 4;
                        return JsonToken.False;
                    }
                    break;
                case 't':
                    if (_length - _pos >= 3 && Read(_pos) == 'r' && Read(_pos + 1) == 'u' && Read(_pos + 2) == 'e')
                    {
                        _pos += 3;
                        return JsonToken.True;
                    }
                    break;
                case 'n':
                    if (_length - _pos >= 3 && Read(_pos) == 'u' && Read(_pos + 1) == 'l' && Read(_pos + 2) == 'l')
                    {
                        _pos += 3;
                        return JsonToken.Null;
                    }
                    break;
                case '0':
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                case '-':
                case '+':
                case '.':
                case 'I':
                case 'N':
                    return JsonToken.Number;
                case ':':
                    return JsonToken.Colon;
            }

            // Steps back so the message reports the offending character's index.
            _pos--;
            throw new Json2Exception("Could not find JSON token at index " + _pos, null);
        }

        private string StrResult()
        {
            string output = _sb.ToString();
            // Clearing the length keeps the builder for reuse; any path that appends must end here
            // or leftover text would prefix the next result.
            _sb.Length = 0;
            return output;
        }

        private void StrAppend(char ch)
        {
            _sb.Append(ch);
        }

        private string ParseNumber()
        {
            // Example: in "[12,3]" NextToken consumes '1' leaving _pos 2, so begin is 1;
            // SkipNumber stops at the comma with _pos 3, numLength is 2 and the result is "12".
            int begin = _pos - 1, numLength;
            SkipNumber();
            numLength = _pos - begin;
            StrAppend(begin, numLength);
            return StrResult();
        }

        private void SkipNumber()
        {
            while (_pos < _length)
            {
                char ch = Read(_pos);
                // A number ends at a comma, closing brace or bracket, any character up to space,
                // or the end of text; letters or a colon stay part of it.
                if (ch == ',' || ch == '}' || ch == ']' || ch <= 32)
                {
                    break;
                }
                _pos++;
            }
        }

        private string ParseString()
        {
            // Start of the current run of plain characters, or -1 if none, so plain runs are
            // copied from the buffer in one call.
            var beg = -1;

            while (_pos < _length)
            {

                char ch = Read(_pos++);
                if (ch == '"')
                {
                    if (beg != -1)
                    {
                        // _pos is already past the quote, hence the -1. Example: for the body
                        // ab\"c" at index 0, the backslash at 2 flushes "ab" with count 3-0-1, the
                        // escape adds a quote, and the closing quote at 5 flushes "c" from beg 4
                        // with count 6-4-1, giving ab"c.
                        StrAppend(beg, _pos - beg - 1);
                    }
                    return StrResult();
                }

                if (ch == '\\')
                {
                    // A trailing backslash leaves the loop and ends in the end-of-text exception.
                    if (_pos >= _length)
                    {
                        break;
                    }

                    if (beg != -1)
                    {
                        StrAppend(beg, _pos - beg - 1);
                        beg = -1;
                    }

                    ch = Read(_pos++);
                    // Escape letters not listed add nothing, so both the backslash and the letter
                    // are dropped.
                    switch (ch)
                    {
                        case '"':
                            StrAppend('"');
                            break;
                        case '\\':
                            StrAppend('\\');
                            break;
                        case '/':
                            StrAppend('/');
                            break;
                        case '0':
                            StrAppend('\0');
                            break;
                        case 'a':
                            StrAppend('\a');
                            break;
                        case 'b':
                            StrAppend('\b');
                            break;
                        case 'f':
                            StrAppend('\f');
                            break;
                        case 'n':
                            StrAppend('\n');
                            break;
                        case 'r':
                            StrAppend('\r');
                            break;
                        case 't':
                            StrAppend('\t');
                            break;
                        case 'v':
                            StrAppend('\v');
                            break;
                        case 'u':
                            int remainingLength = _length - _pos;
                            if (remainingLength < 4)
                            {
                                break;
                            }
                            uint n = ParseUnicode(Read(_pos), Read(_pos + 1), Read(_pos + 2), Read(_pos + 3));
                            StrAppend((char)n);
                            _pos += 4;
                            break;
                    }
                }
                else if (beg == -1)
                {
                    beg = _pos - 1;
                }
            }

            throw new Json2Exception("Unexpectedly reached end of JSON text", null);
        }

        public static uint ParseUnicode(char c1, char c2, char c3, char c4)
        {
            // Each hex digit is weighted by position, most significant first; a non-hex character
            // counts as 0 without error.
            return ParseSingleChar(c1, 0x1000) + ParseSingleChar(c2, 0x100) + ParseSingleChar(c3, 0x10) + ParseSingleChar(c4, 1);
        }

        private static uint ParseSingleChar(char c, uint multiplier)
        {
            if (c >= '0' && c <= '9')
            {
                return (uint)(c - '0') * multiplier;
            }
            if (c >= 'A' && c <= 'F')
            {
                return (uint)(c - 'A' + 10) * multiplier;
            }
            if (c >= 'a' && c <= 'f')
            {
                return (uint)(c - 'a' + 10) * multiplier;
            }
            return 0;
        }

        private void SkipString()
        {
            while (_pos < _length)
            {

                char ch = Read(_pos++);
                if (ch == '"')
                {
                    return;
                }

                if (ch == '\\')
                {
                    if (_pos >= _length)
                    {
                        break;
                    }

                    ch = Read(_pos++);
                    if (ch == 'u')
                    {
                        // The four digits are skipped unchecked; running past the end exits the
                        // loop into the exception.
                        _pos += 4;
                    }
                }
            }

            throw new Json2Exception("Unexpectedly reached end of JSON text", null);
        }


        private IList ParseArray()
        {
            var array = new ArrayList();
            while (true)
            {
                var nextToken = NextToken();
                // Commas are consumed but not required, so "[1 2]" and "[1,,2,]" both yield two
                // elements.
                switch (nextToken)
                {
                    case JsonToken.Comma:
                        break;
                    case JsonToken.SquaredClose:
                        return array;
                    default:
                        array.Add(ParseValue(nextToken));
                        break;
                }
            }
        }

        private void SkipArray()
        {
            while (true)
            {
                var nextToken = NextToken();
                switch (nextToken)
                {
                    case JsonToken.Comma:
                        break;
                    case JsonToken.SquaredClose:
                        return;
                    default:
                        SkipValue(nextToken);
                        break;
                }
            }
        }

        private List<KeyValuePair<string, object>> ParseObject()
        {
            var table = new List<KeyValuePair<string, object>>();

            while (true)
            {
                switch (NextToken())
                {
                    // Any other token is taken as the key's opening quote, and the key is read
                    // with ParseString from there.
                    default:
                        var name = ParseString();
                        if (NextToken() != JsonToken.Colon)
                        {
                            throw new Json2Exception("Expected colon at index " + _pos, null);
                        }
                        var value = ParseValue();
                        // Pairs stay in document order in a list, so duplicate keys are all kept.
                        table.Add(new KeyValuePair<string, object>(name, value));
                        break;
                    case JsonToken.Comma:
                        break;
                    case JsonToken.CurlyClose:
                        return table;
                }
            }
        }

        private void SkipObject()
        {
            while (true)
            {
                switch (NextToken())
                {
                    default:
                        SkipString();
                        if (NextToken() != JsonToken.Colon)
                        {
                            throw new Json2Exception("Expected colon at index " + _pos, null);
                        }
                        SkipValue();
                        break;
                    case JsonToken.Comma:
                        break;
                    case JsonToken.CurlyClose:
                        return;
                }
            }
        }
    }
}
