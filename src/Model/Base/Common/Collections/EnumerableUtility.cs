using System.Collections.Generic;
using System.Linq;

namespace Assets.Model.Base.Common.Collections
{
    public static class EnumerableUtility
    {
        /// <summary>
        /// True for a null collection as well as an empty one.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        /// <summary>
        /// Adds the counts of another dictionary into this one, key by key.
        /// </summary>
        public static void MergeDictionaries<TKey>(this Dictionary<TKey, int> target, Dictionary<TKey, int> other)
        {
            foreach (var pair in other)
            {
                int count;
                target.TryGetValue(pair.Key, out count);
                target[pair.Key] = count + pair.Value;
            }
        }
    }
}
