/*
 * Adapts a TextBuffer to the TextWriter API, so text from any TextWriter consumer lands in that
 * buffer. Single chars, strings and char ranges go to the buffer's Append overloads. After Close
 * or Dispose the buffer reference is dropped, and further writes throw ObjectDisposedException.
 */
using System.Text;

namespace Base.Common.Buffers
{
    public class TextBufferWriter : System.IO.TextWriter
    {
        /// <summary>
        /// Little-endian UTF-16 with no byte order mark; one instance is shared by every writer and
        /// is only returned from the Encoding property.
        /// </summary>
        static readonly Encoding _encoding = new UnicodeEncoding(false, false);

        TextBuffer _buf;

        public TextBufferWriter () : this(new TextBuffer(0)){}

        public TextBufferWriter (TextBuffer buf)
        {
            if(buf == null) throw new System.ArgumentNullException("buf");
            _buf = buf;
        }

        public override Encoding Encoding { get { return _encoding; } }

        protected override void Dispose (bool disposing)
        {
            _buf = null;

            base.Dispose(disposing);
        }

        public override void Close()
        {
            // Close disposes, and disposing clears the buffer field, so call GetBuffer before
            // closing or it returns null.
            Dispose(true);
        }

        public virtual TextBuffer GetBuffer()
        {
            return _buf;
        }

        #region IO

        public override void Write (char value)
        {
            if(_buf == null) throw new System.ObjectDisposedException("Disposed");

            _buf.Append(value);
        }

        public override void Write (string value)
        {
            if(_buf == null) throw new System.ObjectDisposedException("Disposed");

            // A null string writes nothing, matching TextWriter.
            if(value != null)
            {
                _buf.Append(value, 0, 0);
            }
        }

        public override void Write (char[] buffer, int index, int count)
        {
            if(buffer == null) throw new System.ArgumentNullException("buffer");
            if(index < 0) throw new System.ArgumentOutOfRangeException ("index");
            if(count < 0) throw new System.ArgumentOutOfRangeException("count");
            if(buffer.Length - index < count) throw new System.ArgumentException("buffer length");
            if(_buf == null) throw new System.ObjectDisposedException("Disposed");

            _buf.Append(buffer, index, count);
        }

        #endregion
    }
}
