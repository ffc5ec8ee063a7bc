/*
 * Recycles char arrays of TextBuffer.ChunkSize through a shared concurrent queue, creating new
 * ones only when the queue is empty, and counts chunks still out with interlocked adds. Each
 * thread can also hold a private pool of up to two chunks that needs no locking. Whatever that
 * pool still holds when it is finalized goes back to the shared queue.
 */
using System.Threading;

using Assets.Serialization.Json2.Utils;

namespace Base.Common.Buffers
{
    public static class TextChunkPool
    {
        /// <summary>
        /// Raised on every take and lowered on every return, so it counts chunks handed out and not
        /// yet given back.
        /// </summary>
        static long _chunksTaken;

        // http://msdn.microsoft.com/en-us/library/dd642243.aspx#Y900
        // http://blogs.msdn.com/b/ericlippert/archive/2007/02/06/atomicity-volatility-and-immutability-are-different-part-three.aspx
        static readonly ConcurrentQueueCustom<char[]> Chunks = new ConcurrentQueueCustom<char[]>();

        /// <summary>
        /// A thread-static field has no per-thread initializer, so the getter creates each thread's
        /// pool on first use.
        /// </summary>
        [System.ThreadStaticAttribute] static TextChunkThreadLocalPool _threadLocalPool;
        public static TextChunkThreadLocalPool ThreadLocalPool
        {
            get { return _threadLocalPool ?? (_threadLocalPool = new TextChunkThreadLocalPool()); }
        }

        public static char[] Take()
        {
            char[] chunk;
            if(!Chunks.TryDequeue(out chunk))
            {
                chunk = CreateChunk();
            }
            Interlocked.Increment(ref _chunksTaken);
            return chunk;
        }

        // This method should ensure that only one exception could happen (memory)
        // Integrity of pool is not important
        public static char[][] Take(int count)
        {
            char[][] chunks = new char[count][];
            int i = 0;
            char[] chunk;
            // Drain the queue first; only the shortfall is allocated.
            while(i < count && Chunks.TryDequeue(out chunk))
            {
                chunks[i++] = chunk;
            }
            while(i < count)
            {
                chunks[i++] = CreateChunk();
            }
            Interlocked.Add(ref _chunksTaken, count);

            return chunks;
        }

        public static void Return(char[][] chunks, int count)
        {
            for(int i = 0; i < count; i++)
            {
                Chunks.Enqueue(chunks[i]);
            }
            Interlocked.Add(ref _chunksTaken, -count);
        }

        static char[] CreateChunk()
        {
            return new char[TextBuffer.ChunkSize];
        }
    }

    public class TextChunkThreadLocalPool
    {
        public const int Chunks = 2;
        
        int _nChunks;
        readonly char[][] _chunks = new char[Chunks][];

        /// <summary>
        /// Runs on the finalizer thread once a thread's pool is collected, handing its leftover
        /// chunks to the shared queue.
        /// </summary>
        ~TextChunkThreadLocalPool()
        {
            if(_nChunks > 0)
            {
                TextChunkPool.Return(_chunks, _nChunks);
            }
        }

        public char[] Take()
        {
            // Gives null, not a new chunk, when this thread's pool is empty.
            if(_nChunks == 0) return null;
            return _chunks[--_nChunks];
        }

        /// <summary>
        /// Keeps chunks from the end of the caller's first count entries and returns how many it
        /// could not keep. Example: empty pool and count 5 gives free 2, so chunks[3] and chunks[4]
        /// are copied in, 3 is returned, and chunks[0..2] stay with the caller.
        /// </summary>
        public int Return(char[][] chunks, int count)
        {
            // A full pool keeps nothing and hands back the whole count.
            if(_nChunks == _chunks.Length) return count;

            int free = _chunks.Length - _nChunks;
            if(free > count) free = count;
            count -= free;
            System.Array.Copy(chunks, count, _chunks, _nChunks, free);
            _nChunks += free;
            return count;
        }
    }
}
