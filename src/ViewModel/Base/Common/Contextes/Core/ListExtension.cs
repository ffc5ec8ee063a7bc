using System.Collections.Generic;

namespace Assets.ViewModel.Base.Common.Contextes.Core
{
    /// <summary>
    /// RemoveFast does not keep the list order.
    /// </summary>
    public static class ListExtension
    {
        /// <summary>
        /// will remove elemnt without list copy, but swaps last element for the place of value to remove, and drops last index
        /// </summary>
        /// <param name="thisList">this as extension</param>
        /// <param name="toRemove">item to remove</param>
        /// <typeparam name="T">type parameter</typeparam>
        /// <returns>true if element exists in list</returns>
        public static bool RemoveFast<T>(this List<T> thisList, T toRemove)
        {
            var index = thisList.IndexOf(toRemove);
            if (index != -1)
            {
                // Removing one of the last two by index costs at most one shift, so no swap is
                // needed.
                if (index == thisList.Count - 1 || index == thisList.Count - 2)
                    thisList.RemoveAt(index);
                else
                {
                    // Moving the last element into the gap keeps the removal O(1) but changes the
                    // order. IndexOf finds only the first equal item.
                    thisList[index] = thisList[thisList.Count - 1];
                    thisList.RemoveAt(thisList.Count - 1);
                }

                return true;
            }

            return false;
        }
    }
}
