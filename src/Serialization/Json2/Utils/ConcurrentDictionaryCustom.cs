/*
 * Wraps a Dictionary so that each operation runs under a lock on the wrapper instance. TryAdd
 * never replaces an entry and returns false instead, while SetValue adds or overwrites.
 */
using System.Collections.Generic;
using Assets.Serialization.Json2.Utils;

namespace Assets.Serialization.Json2.Utils
{
    public class ConcurrentDictionaryCustom<TKey, TValue>
    {
        private Dictionary<TKey, TValue> _dictionary;

        public ConcurrentDictionaryCustom()
        {
            _dictionary = new Dictionary<TKey, TValue>();
        }

        public bool TryAdd(TKey key, TValue value)
        {
            // Locking on this means outside code locking the same instance shares this monitor.
            lock (this)
            {
                if (_dictionary.ContainsKey(key))
                {
                    return false;
                }
                _dictionary.Add(key, value);
                return true;
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (this)
            {
                if (!_dictionary.ContainsKey(key))
                {
                    value = default(TValue);
                    return false;
                }
                value = _dictionary[key];
                return true;
            }
        }

        public void SetValue(TKey key, TValue value)
        {
            lock (this)
            {
                _dictionary[key] = value;
            }
        }
    }
}
