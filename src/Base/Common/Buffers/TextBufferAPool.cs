/*
 * Keeps cleared TextBufferA instances in a lock-guarded list for reuse: TryTake pops the most
 * recently returned one, and Return clears a buffer before pushing it back.
 */
namespace Base.Common.Buffers
{
    public static class TextBufferAPool
    {
        static readonly object _lock = new object();
        static readonly System.Collections.Generic.List<TextBufferA> _pool = new System.Collections.Generic.List<TextBufferA>();

        public static TextBufferA TryTake (int capacity = TextBufferA.BlockSize)
        {
            lock(_lock)
            {
                int i = _pool.Count - 1;
                // An empty pool yields null rather than a new buffer.
                if(i < 0) return null;
                TextBufferA buf = _pool[i];
                _pool.RemoveAt(i);
                return buf;
            }
        }

        public static void Return (TextBufferA buf)
        {
            buf.Clear();

            lock(_lock)
            {
                _pool.Add(buf);
            }
        }
    }
}
