/*
 * Wraps a Queue so that each operation runs under a lock on the wrapper; Enqueue always returns
 * true, and TryDequeue returns false with a default value when empty.
 */
using System.Collections.Generic;

namespace Assets.Serialization.Json2.Utils
{
    public class ConcurrentQueueCustom<TValue>
    {
        private Queue<TValue> _queue;

        public ConcurrentQueueCustom()
        {
            _queue = new Queue<TValue>();
        }

        public bool Enqueue(TValue value)
        {
            lock (this)
            {
                _queue.Enqueue(value);
                return true;
            }
        }

        public bool TryDequeue(out TValue value)
        {
            lock (this)
            {
                if (_queue.Count == 0)
                {
                    value = default(TValue);
                    return false;
                }
                value = _queue.Dequeue();
                return true;
            }
        }
    }
}
