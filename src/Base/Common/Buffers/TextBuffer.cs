/*
 * Stores a growing run of text as fixed 2048-char chunks taken from TextChunkPool, so appending
 * never moves existing text, and the chunks go back to the pool on Dispose or finalization.
 * Position p lives in chunk p / ChunkSize at offset p % ChunkSize. The read, copy and write
 * methods all walk the chunks with that split: first a partial chunk, then whole chunks from
 * offset 0. Growth runs through EnsureCapacity, EnsureChunk, EnsureChunkList and TakeChunks, which
 * widen the slot array in steps of 64 and fill new slots from the pool. A Length of -1 marks a
 * disposed buffer, and most public methods refuse to run on it.
 */
using System;
using System.IO;
using System.Text;

namespace Base.Common.Buffers
{
    public class TextBuffer : IDisposable
    {
        /// <summary>
        /// Chunk length in chars, so positions split as p / 2048 and p % 2048.
        /// </summary>
        public const int ChunkSize = 2048;
        /// <summary>
        /// The chunk-slot array grows in multiples of this many slots.
        /// </summary>
        public const int ChunkBlock = 64;
        /// <summary>
        /// Slot array in which only the first _nChunks entries hold pooled chunks; the rest are
        /// null.
        /// </summary>
        private char[][] _chunks;
        private int _nChunks;
        /// <summary>
        /// Number of chars in use, or -1 once disposed.
        /// </summary>
        private int _length;

        /// <summary>
        /// Sizes the chunks for the whole string first, so the Append call below does not need to
        /// grow them.
        /// </summary>
        public TextBuffer(string str) : this(str.Length)
        {
            Append(str);
        }

        public TextBuffer(int capacity = 0)
        {
            // A capacity of 0 takes no chunks and leaves _chunks null until the first append.
            EnsureCapacity(capacity);
        }

        public int Length
        {
            get { return _length; }
        }

        public int Capacity
        {
            // Counts allocated chunks, so the value is unchanged after Clear.
            get { return _nChunks * ChunkSize; }
        }

        public bool Disposed
        {
            get { return _length == -1; }
        }

        ~TextBuffer()
        {
            // Returns chunks that Dispose never handed back.
            if (_chunks != null)
                TextChunkPool.Return(_chunks, _nChunks);
        }

        public void Dispose()
        {
            if (Disposed)
                return;

            if (_chunks != null)
                TextChunkPool.Return(_chunks, _nChunks);

            // The fields are cleared so a second Dispose returns early, and SuppressFinalize keeps
            // the finalizer from returning the same chunks again.
            _chunks = null;
            _nChunks = 0;
            _length = -1;

            GC.SuppressFinalize(this);
        }

        public char this[int index]
        {
            get
            {
                // Only the upper bound is tested here. For example, index 4100 reads chunk 2,
                // offset 4.
                if (index >= _length) throw new IndexOutOfRangeException("index");
                return _chunks[index / ChunkSize][index % ChunkSize];
            }
        }

        public TextBuffer Copy()
        {
            if (Disposed) throw new ObjectDisposedException("TextBuffer");

            // The constructor takes enough chunks for _length chars; the initializer then sets the
            // length directly because the chunks are filled by copying rather than by Append.
            var res = new TextBuffer(_length) { _length = _length };
            var iChunk = 0;
            var len = _length;
            while (len > 0)
            {
                // Each pass copies a whole chunk except the last, which holds the remainder. For
                // example, 2500 chars copy 2048, then 452.
                var count = len >= ChunkSize ? ChunkSize : len;
                Array.Copy(_chunks[iChunk], res._chunks[iChunk], count);
                len -= ChunkSize;
                iChunk++;
            }

            return res;
        }

        public void CopyTo(int pos, char[] buffer, int index, int num)
        {
            if (Disposed) throw new ObjectDisposedException("TextBuffer");
            // pos must lie inside the text even when num is 0, so an empty buffer always throws
            // here.
            if (pos >= _length) throw new IndexOutOfRangeException("pos");
            if (pos + num > _length) throw new IndexOutOfRangeException("num");

            var iChunk = pos / ChunkSize;
            var chunkOffset = pos % ChunkSize;
            // The first pass may start mid-chunk, and later passes start at offset 0. For example,
            // pos 2040 with num 20 copies 8 chars from chunk 0 and 12 from chunk 1.
            while (num > 0)
            {
                var count = ChunkSize - chunkOffset;
                if (count > num)
                    count = num;
                Array.Copy(_chunks[iChunk], chunkOffset, buffer, index, count);
                index += count;
                num -= count;
                iChunk++;
                chunkOffset = 0;
            }
        }

        public void AppendTo(StringBuilder sb, int pos, int num)
        {
            if (Disposed) throw new ObjectDisposedException("TextBuffer");
            // A null builder is reported as NullReferenceException; the range rules that follow
            // are the same as in CopyTo.
            if (sb == null) throw new NullReferenceException("sb");

            if (pos >= _length) throw new IndexOutOfRangeException("pos");
            if (pos + num > _length) throw new IndexOutOfRangeException("num");

            var iChunk = pos / ChunkSize;
            var chunkOffset = pos % ChunkSize;
            while (num > 0)
            {
                var count = ChunkSize - chunkOffset;
                if (count > num)
                    count = num;
                sb.Append(_chunks[iChunk], chunkOffset, count);
                num -= count;
                iChunk++;
                chunkOffset = 0;
            }
        }

        public override string ToString()
        {
            if (Disposed) throw new ObjectDisposedException("TextBuffer");
            // A buffer that never took a chunk is empty, and a single chunk converts directly.
            // After Clear, _nChunks stays above 0 while _length is 0, and the loop below then runs
            // zero times.
            if (_nChunks == 0) return String.Empty;
            if (_nChunks == 1) return new string(_chunks[0], 0, _length);

            var sb = new StringBuilder(_length);
            var iChunk = 0;
            for (var len = _length; len > 0; len -= ChunkSize)
                sb.Append(_chunks[iChunk++], 0, len > ChunkSize ? ChunkSize : len);
            return sb.ToString();
        }

        public string Substring(int pos, int num)
        {
            if (Disposed) throw new ObjectDisposedException("TextBuffer");
            if (pos >= _length) throw new IndexOutOfRangeException("pos");
            if (pos + num > _length) throw new IndexOutOfRangeException("num");

            var iChunk = pos / ChunkSize;
            // iChunk2 is the chunk of the position just past the end; when it equals the start
            // chunk, the result is cut from one chunk. A range that ends exactly on a boundary,
            // such as pos 2000 with num 48, gives iChunk2 1 and takes the builder path, with the
            // same result.
            var iChunk2 = (pos + num) / ChunkSize;
            var chunkOffset = pos % ChunkSize;
            if (iChunk == iChunk2)
                return new string(_chunks[iChunk], chunkOffset, num);

            var sb = new StringBuilder(_length);
            while (num > 0)
            {
                var count = ChunkSize - chunkOffset;
                if (count > num)
                    count = num;
                sb.Append(_chunks[iChunk], chunkOffset, count);
                num -= count;
                iChunk++;
                chunkOffset = 0;
            }
            return sb.ToString();
        }

        public void ReadFrom(Stream input, Encoding encoding)
        {
            if (Disposed) throw new ObjectDisposedException("TextBuffer");

            // Disposing the StreamReader also closes input. Each pass reads into the free tail of
            // the chunk that holds position _length, and takes a new chunk first when the last one
            // is full (for example, at _length 2048). The loop stops when Read returns 0, and the
            // text lands after any existing content.
            using (var sr = new StreamReader(input, encoding))
            {
                while (true)
                {
                    var iChunk = _length / ChunkSize;
                    var chunkOffset = _length % ChunkSize;
                    EnsureChunk(iChunk);
                    var count = sr.Read(_chunks[iChunk], chunkOffset, ChunkSize - chunkOffset);
                    if (count == 0)
                        break;
                    _length += count;
                }
            }
        }

        public void WriteTo(Stream output, Encoding encoding)
        {
            if (Disposed) throw new ObjectDisposedException("TextBuffer");

            // Disposing the StreamWriter flushes it and closes output.
            using (var sw = new StreamWriter(output, encoding))
            {
                var iChunk = 0;
                for (var len = _length; len > 0; len -= ChunkSize)
                    sw.Write(_chunks[iChunk++], 0, len > ChunkSize ? ChunkSize : len);
            }
        }

        public void WriteTo(TextWriter output)
        {
            if (Disposed) throw new ObjectDisposedException("TextBuffer");

            var iChunk = 0;
            for (var len = _length; len > 0; len -= ChunkSize)
                output.Write(_chunks[iChunk++], 0, len > ChunkSize ? ChunkSize : len);
        }

        public void WriteTo(TextWriter output, int pos, int len = 0)
        {
            if (Disposed) throw new ObjectDisposedException("TextBuffer");

            // A len of 0 means "to the end of the text"; the range is not checked against Length
            // here.
            if (len == 0)
                len = _length - pos;

            var p0 = pos;
            var p1 = pos + len;

            var iChunk = p0 / ChunkSize;
            pos = p0 % ChunkSize;

            // A start inside a chunk writes that chunk's remainder first, capped at the range, and
            // the loop then writes whole chunks from offset 0. For example, pos 3000 with len 2000
            // writes chunk 1 from 952 for 1096 chars, then 904 chars of chunk 2.
            if (pos != 0)
            {
                len = ChunkSize - pos;
                if (len > p1 - p0)
                    len = p1 - p0;
                output.Write(_chunks[iChunk++], pos, len);
                p0 += len;
            }

            for (; p0 < p1; p0 += len)
            {
                len = p1 - p0;
                if (len > ChunkSize)
                    len = ChunkSize;
                output.Write(_chunks[iChunk++], 0, len);
            }
        }

        public TextBuffer Append(char ch)
        {
            if (Disposed) throw new ObjectDisposedException("TextBuffer");

            // The length is bumped first, so index is the old end, and the chunk for it is taken
            // before the store.
            var index = _length++;
            var iChunk = index / ChunkSize;
            EnsureChunk(iChunk);
            _chunks[iChunk][index % ChunkSize] = ch;
            return this;
        }

        public TextBuffer Append(string str, int index = 0, int count = 0)
        {
            if (str == null) throw new ArgumentException("str");

            // A count of 0 means the rest of str from index, so this overload cannot append zero
            // chars by count alone; an empty str still passes through and copies nothing.
            if (count == 0)
                count = str.Length - index;

            if (index < 0) throw new ArgumentException("index");
            if (count < 0) throw new ArgumentException("count");
            if (index + count > str.Length) throw new ArgumentException("index, count");

            // A single char takes the cheaper Append(char) path.
            if (count == 1)
                return Append(str[index]);

            // All needed chunks are reserved before copying, so the loop only indexes chunks that
            // already exist. For example, _length 2040 plus 20 chars writes 8 into chunk 0 and 12
            // into chunk 1.
            EnsureCapacity(_length + count);
            var iChunk = _length / ChunkSize;
            var chunkOffset = _length % ChunkSize;
            while (count > 0)
            {
                var n = ChunkSize - chunkOffset;
                if (n > count)
                    n = count;
                str.CopyTo(index, _chunks[iChunk], chunkOffset, n);
                index += n;
                count -= n;
                _length += n;
                iChunk++;
                chunkOffset = 0;
            }
            return this;
        }

        public TextBuffer Append(char[] buffer, int index, int count)
        {
            if (buffer == null) throw new ArgumentException("buffer");

            if (index < 0) throw new ArgumentException("index");
            if (count < 0) throw new ArgumentException("count");
            if (index + count > buffer.Length) throw new ArgumentException("index, count");

            // Unlike the string overload, count 0 here appends nothing.
            if (count == 0)
                return this;
            if (count == 1)
                return Append(buffer[index]);

            EnsureCapacity(_length + count);
            var iChunk = _length / ChunkSize;
            var chunkOffset = _length % ChunkSize;
            while (count > 0)
            {
                var n = ChunkSize - chunkOffset;
                if (n > count)
                    n = count;
                Array.Copy(buffer, index, _chunks[iChunk], chunkOffset, n);
                index += n;
                count -= n;
                _length += n;
                iChunk++;
                chunkOffset = 0;
            }
            return this;
        }

        public TextBuffer Append(StringBuilder sb, int index, int count)
        {
            if (sb == null) throw new ArgumentException("buffer");

            if (index < 0) throw new ArgumentException("index");
            if (count < 0) throw new ArgumentException("count");
            if (index + count > sb.Length) throw new ArgumentException("index, count");

            if (count == 0)
                return this;
            if (count == 1)
                return Append(sb[index]);

            EnsureCapacity(_length + count);
            var iChunk = _length / ChunkSize;
            var chunkOffset = _length % ChunkSize;
            while (count > 0)
            {
                var n = ChunkSize - chunkOffset;
                if (n > count)
                    n = count;
                sb.CopyTo(index, _chunks[iChunk], chunkOffset, n);
                index += n;
                count -= n;
                _length += n;
                iChunk++;
                chunkOffset = 0;
            }
            return this;
        }

        public TextBuffer Append(TextBuffer buf)
        {
            if (Disposed) throw new ObjectDisposedException("TextBuffer");

            // Copies buf's text by having buf write itself into a TextBufferWriter wrapped around
            // this buffer.
            using (var wr = new TextBufferWriter(this))
                buf.WriteTo(wr);
            return this;
        }

        public TextBuffer Append(TextBuffer buf, int pos, int len = 0)
        {
            if (Disposed) throw new ObjectDisposedException("TextBuffer");

            // Same range rules as WriteTo(TextWriter, int, int), so a len of 0 copies to the end
            // of buf.
            using (var wr = new TextBufferWriter(this))
                buf.WriteTo(wr, pos, len);
            return this;
        }

        public void Clear()
        {
            if (Disposed) throw new ObjectDisposedException("TextBuffer");
            // Only the length is reset; the chunks stay allocated for reuse.
            _length = 0;
        }

        public void EnsureCapacity(int capacity)
        {
            if (Disposed) throw new ObjectDisposedException("TextBuffer");
            // Makes sure chunk index capacity / ChunkSize exists. For example, 2048 gives index 1,
            // which is two chunks holding 4096 chars; a capacity of 0 or less takes none.
            if (capacity > 0)
                EnsureChunk(capacity / ChunkSize);
        }

        private void EnsureChunk(int iChunks)
        {
            if (iChunks < _nChunks)
                return;

            // iChunks is an index, so one more chunk than that is needed in total.
            var cntChunks = iChunks + 1;
            EnsureChunkList(cntChunks);
            TakeChunks(cntChunks - _nChunks);
        }

        private void EnsureChunkList(int len)
        {
            // Rounds the slot count up to a multiple of ChunkBlock, so 65 becomes 128 and the slot
            // array is resized only every 64 chunks.
            var x = len % ChunkBlock;
            if (x > 0)
                len = len + ChunkBlock - x;

            if (_chunks == null)
                _chunks = new char[len][];
            else if (len > _chunks.Length)
                Array.Resize(ref _chunks, len);
        }

        private void TakeChunks(int count)
        {
            // Fills the slots from _nChunks upward, taking each chunk from the pool.
            for (var i = 0; i < count; i++)
                _chunks[_nChunks++] = TextChunkPool.Take();
        }
    }
}
