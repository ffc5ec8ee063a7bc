using System.Collections.Generic;
using System.Linq;

namespace Assets.Model.Base.Common.Collections
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// True for a null collection as well as an empty one.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }
    }
}
