/*
 * Extension methods that fill a Collection<T> of contexts by building one new context per input
 * value, per index or per count, and then hand the result to the collection's own Set or Set2. The
 * typed overloads pick a factory from ContextUtils and forward it to the general Set overloads
 * further down, which take the factory as a delegate. Most sequences passed on are lazy LINQ
 * queries, so the factories run only when the collection enumerates them. A null input is
 * forwarded as null rather than as an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.ViewModel.Common.Contextes.Core
{
    public static class CollectionUtils
    {
        public static void SetFake<T>(this Collection<T> collection, int count)
            where T : Context, IFakeableContext, new()
        {
            // The factory runs once per slot, so each element is a separate new instance with
            // SetFake already applied.
            Set(collection, count, ContextUtils.MakeFake<T>);
            // The guarded block calls the same factory instantiation used above and discards its
            // result.
            if (Model.AotFixes.False)
            {
                ContextUtils.MakeFake<T>();
            }
        }

        public static void Add<T, TV>(this Collection<T> collection, TV value)
            where T : Context, ISettableContext<TV>, new()
        {
            collection.Add(ContextUtils.Make<T, TV>(value));
        }

        public static void SetByIndex<T>(this Collection<T> collection, int count)
            where T : Context, ISettableContext<int>, new()
        {
            // The items are set with 0 through count-1, and a count of zero or less yields none.
            collection.Set(ContextUtils.MakeByIndex<T>(count));
        }

        public static void Set<T, TV>(this Collection<T> collection, IEnumerable<TV> values)
            where T : Context, ISettableContext<TV>, new()
        {
            Set(collection, values, ContextUtils.Make<T, TV>);
            if (Model.AotFixes.False)
            {
                ContextUtils.Make<T, TV>(default(TV));
            }
        }

        public static void Set<T, TV1, TV2>(this Collection<T> collection, IEnumerable<TV1> values1, IEnumerable<TV2> values2)
            where T : Context, ISettableContext<TV1>, ISettableContext<TV2>, new()
        {
            Set(collection, values1, values2, ContextUtils.Make<T, TV1>, ContextUtils.Make<T, TV2>);
            if (Model.AotFixes.False)
            {
                ContextUtils.Make<T, TV1>(default(TV1));
                ContextUtils.Make<T, TV2>(default(TV2));
            }
        }

        public static void Add<T, TV>(this Collection<T> collection, Model.Gameplay.UserReadContext user, TV value)
            where T : SimpleContext, ISettableContext2<TV>, new()
        {
            collection.Add(ContextUtils.Make<T, TV>(user, value));
        }

        public static void SetByIndex<T>(this Collection<T> collection, Model.Gameplay.UserReadContext user, int count)
            where T : SimpleContext, ISettableContext2<int>, new()
        {
            collection.Set(ContextUtils.MakeByIndex<T>(user, count));
        }

        public static void Set<T, TV>(this Collection<T> collection, Model.Gameplay.UserReadContext user, IEnumerable<TV> values)
            where T : Context, ISettableContext2<TV>, new()
        {
            // The lambda captures user, so every value is built with the same user.
            collection.Set(values, v => ContextUtils.Make<T, TV>(user, v));
        }

        public static void Set<T, TV1, TV2>(this Collection<T> collection, Model.Gameplay.UserReadContext user, IEnumerable<TV1> values1, IEnumerable<TV2> values2)
            where T : SimpleContext, ISettableContext2<TV1>, ISettableContext2<TV2>, new()
        {
            collection.Set(values1, values2, v => ContextUtils.Make<T, TV1>(user, v), v => ContextUtils.Make<T, TV2>(user, v));
        }

        /// <summary>
        /// Unlike the sequence overloads, this builds the array eagerly, so make is called count
        /// times before collection.Set. A count of zero gives an empty array, and a negative count
        /// throws when the array is allocated.
        /// </summary>
        public static void Set<T>(this Collection<T> collection, int count, Func<T> make) where T : Context
        {
            T[] items = new T[count];
            for (int i = 0; i < count; i++)
            {
                items[i] = make();
            }
            collection.Set(items);
        }

        public static void Set<T, TV>(this Collection<T> collection, IEnumerable<TV> values, Func<TV, T> make) where T : Context
        {
            // Select is deferred, so make is not called here but each time the collection
            // enumerates applied.
            IEnumerable<T> applied = values == null ? null : values.Select(make);
            collection.Set(applied);
        }

        public static void Set<T, TV>(this Collection<T> collection, IEnumerable<TV> values, Func<TV, int, T> make) where T : Context
        {
            // This Select overload passes each value's zero-based position as the second argument,
            // so values {a, b} give make(a, 0) and make(b, 1).
            IEnumerable<T> applied = values == null ? null : values.Select(make);
            collection.Set(applied);
        }

        /// <summary>
        /// Both sources share one factory. When either is null the other is used alone, and only
        /// when both are null does the collection receive null. For example, {1, 2} and {3} yield
        /// make(1), make(2), make(3) in that order.
        /// </summary>
        public static void Set<T, TV>(this Collection<T> collection, IEnumerable<TV> values1, IEnumerable<TV> values2, Func<TV, T> make) where T : Context
        {
            IEnumerable<T> result;
            if (values1 == null)
            {
                if (values2 == null)
                {
                    result = null;
                }
                else
                {
                    result = values2.Select(make);
                }
            }
            else
            {
                if (values2 == null)
                {
                    result = values1.Select(make);
                }
                else
                {
                    result = values1.Concat(values2).Select(make);
                }
            }
            collection.Set(result);
        }

        /// <summary>
        /// This works like the overload above, but each source keeps its own factory, and items
        /// from values1 always come before items from values2.
        /// </summary>
        public static void Set<T, TV1, TV2>(this Collection<T> collection, IEnumerable<TV1> values1, IEnumerable<TV2> values2, Func<TV1, T> make1, Func<TV2, T> make2) where T : Context
        {
            IEnumerable<T> result;
            if (values1 == null)
            {
                if (values2 == null)
                {
                    result = null;
                }
                else
                {
                    result = values2.Select(make2);
                }
            }
            else
            {
                if (values2 == null)
                {
                    result = values1.Select(make1);
                }
                else
                {
                    result = values1.Select(make1).Concat(values2.Select(make2));
                }
            }
            collection.Set(result);
        }

        public static void Set<T>(this Collection<T> collection, IEnumerable<T> items1, IEnumerable<T> items2) where T : Context
        {
            // A null argument is skipped, and the collection gets null only when both are null.
            collection.Set(items1 != null
                               ? (items2 != null ? items1.Concat(items2) : items1)
                               : items2);
        }

        /// <summary>
        /// Instead of finished contexts, this passes one setter per value to Set2. Each setter
        /// receives an item, possibly null, and returns it after applying the value.
        /// </summary>
        public static void Set2<T, TV>(this Collection<T> collection, IEnumerable<TV> values) where T : Context, ISettableContext<TV>, new()
        {
            IEnumerable<Func<T, T>> result = values == null
                                                 ? null
                                                 : values.Select(v => MakeSetter<T, TV>(v));
            collection.Set2(result);
        }

        private static Func<T, T> MakeSetter<T, TV>(TV v) where T : Context, ISettableContext<TV>, new()
        {
            // A null item is replaced by a new T, so the setter never returns null. A non-null
            // item is changed in place and returned as the same instance.
            return item =>
                {
                    if (item == null)
                    {
                        item = new T();
                    }
                    item.Set(v);
                    return item;
                };
        }

        public static void Set2<T, TV>(this Collection<T> collection, Model.Gameplay.UserReadContext user, IEnumerable<TV> values) where T : Context, ISettableContext2<TV>, new()
        {
            // This uses the same setter scheme as the Set2 above, with the user passed to every
            // Set call.
            IEnumerable<Func<T, T>> result = values == null
                                                 ? null
                                                 : values.Select(v => MakeSetter<T, TV>(user, v));
            collection.Set2(result);
        }

        private static Func<T, T> MakeSetter<T, TV>(Model.Gameplay.UserReadContext user, TV v) where T : Context, ISettableContext2<TV>, new()
        {
            return item =>
                {
                    if (item == null)
                    {
                        item = new T();
                    }
                    item.Set(user, v);
                    return item;
                };
        }
    }
}
