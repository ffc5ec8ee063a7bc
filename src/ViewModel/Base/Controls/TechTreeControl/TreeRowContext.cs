/*
 * Keeps each of the three cells in its own Property, so a view can bind to each one; the indexer
 * and the enumerator read the same three values in the same order.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Controls.TechTreeControl
{
    /// <summary>
    /// One row of three cells of a tree form; the index gives the cell, 0 to 2.
    /// </summary>
    public class TreeRowContext<T> : SimpleContext, IEnumerable<T> where T : Context
    {
        public readonly Property<T> First;
        public readonly Property<T> Second;
        public readonly Property<T> Third;

        public TreeRowContext(T first, T second, T third)
        {
            First = new Property<T>(first);
            Second = new Property<T>(second);
            Third = new Property<T>(third);
        }

        public T this[int index]
        {
            // Any index other than 0 or 1, whether negative or above 2, returns the third cell and
            // does not throw.
            get { return index == 0 ? First.Value : index == 1 ? Second.Value : Third.Value; }
        }

        /// <summary>
        /// Yields the three cells' current values in order, with no check for null.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            yield return First.Value;
            yield return Second.Value;
            yield return Third.Value;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
