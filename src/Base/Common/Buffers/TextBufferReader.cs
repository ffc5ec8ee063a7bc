/*
 * Reads a TextBuffer as a TextReader, moving a cursor from a start position up to the buffer
 * length captured at construction. Single characters, blocks, lines and the remainder come
 * straight from the buffer by index, CopyTo or Substring. Dispose drops the buffer, so every later
 * read throws ObjectDisposedException.
 */
namespace Base.Common.Buffers
{
    public class TextBufferReader : System.IO.TextReader
    {
        TextBuffer _buf;
        int _pos;
        int _length;

        public TextBufferReader (TextBuffer buf, int pos = 0)
        {
            if(buf == null) throw new System.ArgumentNullException("buf");
            // pos may equal Length, which gives a reader that is already at its end.
            if(pos > buf.Length) throw new System.ArgumentException("pos");

            _buf = buf;
            _pos = pos;
            // The length is fixed here, so characters appended to the buffer after construction
            // are never read.
            _length = buf.Length;
        }

        protected override void Dispose (bool disposing)
        {
            _buf = null;
            _pos = 0;
            _length = 0;

            base.Dispose(disposing);
        }

        public override int Peek()
        {
            if(_buf == null) throw new System.ObjectDisposedException("Disposed");
            if(_pos == _length) return -1;

            return _buf[_pos];
        }

        public override int Read()
        {
            if(_buf == null) throw new System.ObjectDisposedException("Disposed");
            if(_pos == _length) return -1;

            return _buf[_pos++];
        }

        public override int Read (char[] buffer, int index, int count)
        {
            if(buffer == null) throw new System.ArgumentNullException("buffer");
            if(index < 0) throw new System.ArgumentOutOfRangeException ("index");
            if(count < 0) throw new System.ArgumentOutOfRangeException("count");
            if(buffer.Length - index < count) throw new System.ArgumentException();
            if(_buf == null) throw new System.ObjectDisposedException("Disposed");

            // Copies at most count characters; at the end n is 0, so 0 is returned as TextReader
            // expects.
            int n = _length - _pos;
            if(n > 0)
            {
                if(n > count)
                {
                    n = count;
                }
                _buf.CopyTo(_pos, buffer, index, n);
                _pos += n;
            }
            return n;
        }

        public override string ReadLine()
        {
            if(_buf == null) throw new System.ObjectDisposedException("Disposed");

            int i;
            for(i = _pos; i < _length; ++i)
            {
                char c = _buf[i];
                if(c == '\n' || c == '\r')
                {
                    string line = _buf.Substring(_pos, i - _pos);
                    _pos = i + 1;
                    // A \r followed by \n counts as one break: "a\r\nb" gives "a", then "b", then
                    // null.
                    if(c == '\r' && (_pos < _length && _buf[_pos] == '\n'))
                    {
                        ++_pos;
                    }
                    return line;
                }
            }
            // Text after the last break is returned as a final line; input ending in a break, such
            // as "a\n", gives "a" and then null, with no extra empty line.
            if(i > _pos)
            {
                string line = _buf.Substring(_pos, i - _pos);
                _pos = i;
                return line;
            }
            return null;
        }

        public override string ReadToEnd()
        {
            if(_buf == null) throw new System.ObjectDisposedException("Disposed");

            string s;
            // At position 0 the buffer's ToString is used instead of Substring.
            if(_pos == 0)
            {
                s = _buf.ToString();
            }
            else
            {
                s = _buf.Substring(_pos, _length - _pos);
            }
            _pos = _length;
            return s;
        }
    }
}
