/*
 * Turns JSON text held in a TextBuffer into plain .NET values, or steps over one value without
 * building it. Parse and Skip first check that something other than whitespace remains; then
 * NextToken consumes the first significant character, and ParseValue or SkipValue dispatches on
 * that token, recursing for nested arrays and objects. Every step shares one cursor, _pos, and
 * moves it past what it consumed, so calls must follow the text's order. Strings and numbers are
 * collected in one shared StringBuilder that is emptied after each result. Objects become ordered
 * lists of name/value pairs, arrays become ArrayLists, and numbers stay as raw text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Assets.Serialization.Json2.Readers
{
	public class JsonReader
	{
		private readonly int _length;
		/// <summary>
		/// Index of the next unread character; it starts at the constructor's pos and only moves
		/// forward.
		/// </summary>
		private int _pos;
		private readonly Base.Common.Buffers.TextBuffer _json;
		private readonly StringBuilder _sb = new StringBuilder();

		public JsonReader(Base.Common.Buffers.TextBuffer json, int pos = 0)
		{
			_json = json;
			_length = _json == null ? 0 : _json.Length;
			_pos = pos;
		}

		char Read(int pos)
		{
			return _json[pos];
		}

		void StrAppend(int pos, int count)
		{
			_json.AppendTo(_sb, pos, count);
		}

		#region Parse tokens

		/// <summary>
		/// Returns null for null, empty or whitespace-only input; otherwise it reads one value and
		/// leaves _pos just after it, ignoring any text that follows.
		/// </summary>
		public object Parse()
		{
			if (IsNullOrEmpty())
				return null;
			return ParseValue();
		}

		public void Skip()
		{
			if (IsNullOrEmpty())
				return;
			SkipValue();
		}

		/// <summary>
		/// Looks ahead without moving _pos and returns true when only space, tab, newline or
		/// carriage return remain. Any other character, including a control character below a
		/// space, returns false.
		/// </summary>
		bool IsNullOrEmpty()
		{
			for (var i = _pos; i < _length; ++i)
			{
				var c = Read(i);
				if (c > ' ')
				{
					return false;
				}
				switch (c)
				{
					case ' ':
					case '\t':
					case '\n':
					case '\r':
						continue;
					default:
						return false;
				}
			}
			return true;
		}

		object ParseValue()
		{
			return ParseValue(NextToken());
		}

		object ParseValue(JsonToken token)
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
					throw new Json2Exception("Unrecognized JSON token at index " + _pos);
			}
		}

		void SkipValue()
		{
			SkipValue(NextToken());
		}

		void SkipValue(JsonToken token)
		{
			switch (token)
			{
				case JsonToken.Number:
					SkipNumber();
					return;
				case JsonToken.String:
					SkipString();
					return;
				case JsonToken.CurlyOpen:
					SkipObject();
					return;
				case JsonToken.SquaredOpen:
					SkipArray();
					return;
				case JsonToken.True:
					return;
				case JsonToken.False:
					return;
				case JsonToken.Null:
					return;
				default:
					throw new Json2Exception("Unrecognized JSON token at index " + _pos);
			}
		}

		/// <summary>
		/// Skips whitespace, then consumes one character and classifies it. For true, false and
		/// null it also consumes the rest of the word, so callers never see those letters.
		/// </summary>
		JsonToken NextToken()
		{
			char c = '\0';
			while (_pos < _length)
			{
				c = Read(_pos);
				if (c > ' ' || (c != ' ' && c != '\t' && c != '\n' && c != '\r'))
					break;
				++_pos;
			}

			if (_pos == _length)
			{
				throw new Json2Exception("Reached end of JSON text unexpectedly");
			}

			++_pos;
			switch (c)
			{
				case '"':
					return JsonToken.String;
				case ',':
					return JsonToken.Comma;
				case ':':
					return JsonToken.Colon;

				case '{':
					return JsonToken.CurlyOpen;
				case '}':
					return JsonToken.CurlyClose;
				case '[':
					return JsonToken.SquaredOpen;
				case ']':
					return JsonToken.SquaredClose;
				case 'I':
				case 'N':
				case '-':
				case '+':
				case '.':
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
					return JsonToken.Number;


				case 'f':
					// _pos is already past the 'f', so four more characters must spell "alse". For
					// example, in "false]" with 'f' at 10, indexes 11 to 14 are checked and _pos
					// ends at 15.
					if (_length - _pos >= 4 &&
				Read(_pos + 0) == 'a' &&
				Read(_pos + 1) == 'l' &&
				Read(_pos + 2) == 's' &&
				Read(_pos + 3) == 'e')
					{
						_pos += 4;
						return JsonToken.False;
					}
					break;

				case 't':
					if (_length - _pos >= 3 &&
				Read(_pos + 0) == 'r' &&
				Read(_pos + 1) == 'u' &&
				Read(_pos + 2) == 'e')
					{
						_pos += 3;
						return JsonToken.True;
					}
					break;

				case 'n':
					if (_length - _pos >= 3 &&
				Read(_pos + 0) == 'u' &&
				Read(_pos + 1) == 'l' &&
				Read(_pos + 2) == 'l')
					{
						_pos += 3;
						return JsonToken.Null;
					}
					break;
			}

			// The pre-decrement moves _pos back onto the unrecognised character, so the message
			// reports that character's own index.
			throw new Json2Exception("Could not find JSON token at index " + (--_pos));
		}
		#endregion

		#region Token Parsers

		private string StrResult()
		{
			var str = _sb.ToString();
			_sb.Length = 0;
			return str;
		}

		void StrAppend(char ch)
		{
			_sb.Append(ch);
		}

		/// <summary>
		/// Returns the number's text, not a numeric value. For "-12.5," the start is the '-' one
		/// before _pos, SkipNumber stops on the comma, and "-12.5" is returned.
		/// </summary>
		string ParseNumber()
		{
			var startPos = _pos - 1;
			SkipNumber();

			var numLength = _pos - startPos;
			StrAppend(startPos, numLength);

			return StrResult();
		}

		/// <summary>
		/// Stops on a comma, ']', '}' or any character at or below a space, leaving _pos on it for
		/// the next NextToken.
		/// </summary>
		void SkipNumber()
		{
			while (_pos < _length)
			{
				var ch = Read(_pos);

				if (ch == ',' || ch == '}' || ch == ']' || ch <= ' ')
					break;

				++_pos;
			}
		}

		/// <summary>
		/// Called with _pos just past the opening quote. startPos marks the start of the current
		/// run of plain characters; that run is copied in one step when a backslash or the closing
		/// quote ends it.
		/// </summary>
		string ParseString()
		{
			var startPos = -1;

			while (_pos < _length)
			{
				var ch = Read(_pos++);

				if (ch == '"')
				{
					if (startPos != -1)
					{
						// _pos is one past the quote, so subtracting one more excludes it. For
						// "ab" with the opening quote at 0, the run starts at 1, the closing quote
						// is read at 3, _pos becomes 4, and the length is 4-1-1 = 2.
						var len = _pos - startPos - 1;
						StrAppend(startPos, len);
					}
					return StrResult();
				}
				if (ch == '\\')
				{
					if (_pos >= _length)
						break;

					if (startPos != -1)
					{
						var len = _pos - startPos - 1;
						StrAppend(startPos, len);
						startPos = -1;
					}

					ch = Read(_pos++);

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
							var remainingLength = _length - _pos;
							if (remainingLength < 4)
								break;

							var unicodeChar = ParseUnicode(Read(_pos + 0), Read(_pos + 1), Read(_pos + 2), Read(_pos + 3));

							StrAppend((char)unicodeChar);
							_pos += 4;
							break;
					}
				}
				else
				{
					if (startPos == -1)
						startPos = _pos - 1;
				}
			}

			throw new Json2Exception("Unexpectedly reached end of JSON text");
		}

		/// <summary>
		/// Combines four hex digits, most significant first: "00e9" gives 0 + 0 + 14*0x10 + 9 =
		/// 233. A character outside 0-9, A-F and a-f counts as 0.
		/// </summary>
		public static uint ParseUnicode(char c1, char c2, char c3, char c4)
		{
			return ParseSingleChar(c1, 0x1000) + ParseSingleChar(c2, 0x100) + ParseSingleChar(c3, 0x10) + ParseSingleChar(c4, 0x1);
		}

		static uint ParseSingleChar(char c, uint multiplier)
		{
			if (c >= '0' && c <= '9')
			{
				return (uint)(((c - '0')) * multiplier);
			}
			if (c >= 'A' && c <= 'F')
			{
				return (uint)((((c - 'A') + 10)) * multiplier);
			}
			if (c >= 'a' && c <= 'f')
			{
				return (uint)((((c - 'a') + 10)) * multiplier);
			}
			return 0;
		}

		void SkipString()
		{
			while (_pos < _length)
			{
				var ch = Read(_pos++);

				if (ch == '"')
				{
					return;
				}
				if (ch == '\\')
				{
					if (_pos >= _length)
						break;

					ch = Read(_pos++);

					switch (ch)
					{
						case 'u':
							_pos += 4;
							break;
					}
				}
			}

			throw new Json2Exception("Unexpectedly reached end of JSON text");
		}

		/// <summary>
		/// Commas are consumed and ignored. Any other token starts an element, which is parsed from
		/// that token until ']' is met.
		/// </summary>
		ArrayList ParseArray()
		{
			var arr = new ArrayList();
			while (true)
			{
				var token = NextToken();
				switch (token)
				{
					case JsonToken.Comma:
						continue;
					case JsonToken.SquaredClose:
						return arr;
					default:
						arr.Add(ParseValue(token));
						break;
				}
			}
		}

		void SkipArray()
		{
			while (true)
			{
				var token = NextToken();
				switch (token)
				{
					case JsonToken.Comma:
						continue;
					case JsonToken.SquaredClose:
						return;
					default:
						SkipValue(token);
						break;
				}
			}
		}

		/// <summary>
		/// Members keep their text order, and duplicate names are all kept because the result is a
		/// list rather than a dictionary.
		/// </summary>
		List<KeyValuePair<string, object>> ParseObject()
		{
			var obj = new List<KeyValuePair<string, object>>();
			while (true)
			{
				switch (NextToken())
				{
					case JsonToken.Comma:
						continue;
					case JsonToken.CurlyClose:
						return obj;
					default:
						// The token just read is taken as the opening quote of the member name, so
						// ParseString continues from the character after it.
						var name = ParseString();

						if (NextToken() != JsonToken.Colon)
						{
							throw new Json2Exception("Expected colon at index " + _pos);
						}
						var value = ParseValue();
						obj.Add(new KeyValuePair<string, object>(name,value));
						break;
				}
			}
		}

		void SkipObject()
		{
			while (true)
			{
				switch (NextToken())
				{
					case JsonToken.Comma:
						continue;
					case JsonToken.CurlyClose:
						return;
					default:
						SkipString();

						if (NextToken() != JsonToken.Colon)
						{
							throw new Json2Exception("Expected colon at index " + _pos);
						}
						SkipValue();
						break;
				}
			}
		}
		#endregion Token Parsers
	}
}
