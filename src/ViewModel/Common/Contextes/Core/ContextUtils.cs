/*
 * Factories that create a context with new T() and set it up through its SetFake or Set interface,
 * with or without a user, before returning it. The MakeByIndex iterators feed Make with
 * consecutive indexes.
 */
using System.Collections.Generic;

namespace Assets.ViewModel.Common.Contextes.Core
{
    public static class ContextUtils
    {
        public static T MakeFake<T>() where T : Context, IFakeableContext, new()
        {
            T result = new T();
            result.SetFake();
            return result;
        }

        public static T Make<T, TV>(TV value) where T : Context, ISettableContext<TV>, new()
        {
            T result = new T();
            result.Set(value);
            return result;
        }

        public static T Make<T, TV>(Model.Gameplay.UserReadContext user, TV value) where T : Context, ISettableContext2<TV>, new()
        {
            T result = new T();
            result.Set(user, value);
            return result;
        }

        public static IEnumerable<T> MakeByIndex<T>(int count) where T : Context, ISettableContext<int>, new()
        {
            // The sequence is lazy, so each enumeration creates a fresh set of contexts set with 0
            // to count-1. A count of 3 gives three contexts set with 0, 1 and 2, and a count of
            // zero or less yields none.
            for (int i = 0; i < count; i++)
            {
                yield return Make<T>(i);
            }
        }

        public static IEnumerable<T> MakeByIndex<T>(Model.Gameplay.UserReadContext user, int count) where T : Context, ISettableContext2<int>, new()
        {
            // This produces the same sequence as above, with the same user passed to every item.
            for (int i = 0; i < count; i++)
            {
                yield return Make<T>(user, i);
            }
        }

        public static T Make<T>(int index) where T : Context, ISettableContext<int>, new()
        {
            T result = new T();
            result.Set(index);
            return result;
        }

        public static T Make<T>(Model.Gameplay.UserReadContext user, int index) where T : Context, ISettableContext2<int>, new()
        {
            T result = new T();
            result.Set(user, index);
            return result;
        }
    }
}
