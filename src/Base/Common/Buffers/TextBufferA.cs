/*
 * Holds text in one contiguous char array that grows in 2048-char blocks, with instances recycled
 * through TextBufferAPool. Instances come from Take, which prefers a pooled buffer. They go back
 * to the pool on Dispose, or from the finalizer if never disposed, and the finalizer re-registers
 * the object so a later reuse can be finalized again. The indexer, CopyTo and Substring check only
 * the array's bounds, not Length.
 */
using System;
using System.IO;
using System.Text;

namespace Base.Common.Buffers
{
    public class TextBufferA : IDisposable
    {
        public const int BlockSize = 2048;
        private char[] _buf;
        private int _length;

        /// <summary>
        /// Private, so instances are created through Take.
        /// </summary>
        private TextBufferA(int capacity = BlockSize)
        {
            _buf = new char[capacity];
            _length = 0;
        }

        public int Length
        {
            get { return _length; }
        }

        public int Capacity
        {
            get { return _buf.Length; }
        }

        public static TextBufferA Take(int capacity = BlockSize)
        {
            return TextBufferAPool.TryTake(capacity) ?? new TextBufferA(capacity);
        }

        ~TextBufferA()
        {
            // Skipped during shutdown or domain unload; otherwise the object is handed back to the
            // pool and kept finalizable.
            if (Environment.HasShutdownStarted || AppDomain.CurrentDomain.IsFinalizingForUnload())
                return;

            TextBufferAPool.Return(this);
            GC.ReRegisterForFinalize(this);
        }

        public void Dispose()
        {
            TextBufferAPool.Return(this);
        }

        public char this[int index]
        {
            get { return _buf[index]; }
        }

        public void CopyTo(int pos, char[] buffer, int index, int num)
        {
            Array.Copy(_buf, pos, buffer, index, num);
        }

        public string Substring(int pos, int num)
        {
            return new string(_buf, pos, num);
        }

        public void ReadFrom(Stream input, Encoding encoding)
        {
            using (var reader = new StreamReader(input, encoding))
            {
                var len = _length;
                // The array grows before each read when full, so Read always has room and returns
                // 0 only at end of input; disposing the reader closes input.
                if (len == _buf.Length)
                    Array.Resize(ref _buf, _buf.Length + BlockSize);
                int n;
                while ((n = reader.Read(_buf, len, _buf.Length - len)) != 0)
                {
                    len += n;
                    if (len == _buf.Length)
                        Array.Resize(ref _buf, _buf.Length + BlockSize);
                }
                _length = len;
            }
        }

        public void WriteTo(Stream output, Encoding encoding)
        {
            using (var writer = new StreamWriter(output, encoding))
                writer.Write(_buf, 0, _length);
        }

        public void WriteTo(TextWriter output)
        {
            output.Write(_buf, 0, _length);
        }

        public override string ToString()
        {
            return new string(_buf, 0, _length);
        }

        public TextBufferA Append(char ch)
        {
            var index = _length++;
            // Length is raised first, so EnsureCapacity sees the new size and index is the old
            // end.
            EnsureCapacity(_length);
            _buf[index] = ch;
            return this;
        }

        public TextBufferA Append(string str)
        {
            return Append(str, 0, str.Length);
        }

        public TextBufferA Append(string str, int index, int count)
        {
            if (str == null) throw new ArgumentException("str");
            if (index < 0) throw new ArgumentException("index");
            if (count < 0) throw new ArgumentException("count");
            if (index + count > str.Length) throw new ArgumentException("index, count");

            if (count == 0)
                return this;

            if (count == 1)
                return Append(str[index]);

            var len = _length;
            // Length grows before the copy, while len keeps the old end as the copy target.
            EnsureCapacity(_length += count);
            str.CopyTo(index, _buf, len, count);
            return this;
        }

        public TextBufferA Append(char[] buffer, int index, int count)
        {
            if (buffer == null) throw new ArgumentException("buffer");
            if (index < 0) throw new ArgumentException("index");
            if (count < 0) throw new ArgumentException("count");
            if (index + count > buffer.Length) throw new ArgumentException("index, count");

            if (count == 0)
                return this;

            if (count == 1)
                return Append(buffer[index]);

            var len = _length;
            EnsureCapacity(_length += count);
            Array.Copy(buffer, index, _buf, len, count);
            return this;
        }

        public void EnsureCapacity(int capacity)
        {
            if (capacity <= _buf.Length)
                return;

            // Rounds up past the request to the next block: 2049 gives 4096, and an exact 4096
            // gives 6144.
            capacity = (capacity / BlockSize + 1) * BlockSize;
            Array.Resize(ref _buf, capacity);
        }

        public void Clear()
        {
            // The array keeps its size and its old contents.
            _length = 0;
        }
    }
}
