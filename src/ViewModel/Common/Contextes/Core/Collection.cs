/*
 * A bindable list of contexts. The abstract Collection owns the enabled flag, the selection, the
 * count property and the item slots, while Collection<T> keeps the items in a List<T>. Each change
 * method first updates the list, then calls a Raise method. That method enables or disables the
 * affected items, fires the matching event and finishes in RaiseChanged. RaiseChanged resyncs the
 * slots, resets a selection past the end, updates ItemsCount and fires OnItemsChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Assets.ViewModel.Common.Contextes.Core
{
    /// <summary>
    /// A list of item contexts that views bind to. Items are enabled while the collection is, and
    /// every change is reported through the events a list view listens to.
    /// </summary>
    public abstract class Collection : Context
    {
        public delegate void ItemsChanged();

        public event ItemsChanged OnItemsChanged;
        public event Action<int, Context> OnItemInsert;
        public event Action<int> OnItemRemove;
        public event Action OnItemsClear;
        public event Action<int, IEnumerable<IContext>> OnItemsRangeInsert;
        public event Action OnSelectionChange;

        /// <summary>
        /// Mirrors Count as a property views can bind to. RaiseChanged updates it.
        /// </summary>
        private readonly IntProperty _itemsCount = new IntProperty();
        /// <summary>
        /// Slots grow on request and never shrink; RaiseChanged points each one at its current item
        /// or at null.
        /// </summary>
        private readonly List<VariableContext<Context>> _placeholders = new List<VariableContext<Context>>();
        private bool _enabled;
        /// <summary>
        /// -1 means no selection.
        /// </summary>
        private int _selectedIndex = -1;

        public ReadProperty<int> ItemsCount
        {
            get { return _itemsCount; }
        }

        public abstract int Count { get; }

        public bool HasItems
        {
            get { return Count > 0; }
        }

        public abstract Context GetBaseItem(int index);

        public IContext this[int index]
        {
            get { return GetBaseItem(index); }
        }

        public override bool Enabled
        {
            get { return _enabled; }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // Setting the current value again fires no event.
                if (_selectedIndex == value) return;
                _selectedIndex = value;
                if (OnSelectionChange != null)
                    OnSelectionChange();
            }
        }

        /// <summary>
        /// A slot that follows the item at the index, for bindings whose path names an item.
        /// </summary>
        public VariableContext GetItemPlaceholder(int collectionItemIndex)
        {
            // Example: with no slots yet and two items, asking for index 3 creates slots 0 to 3.
            // Slots 2 and 3 hold null until items arrive.
            while (_placeholders.Count <= collectionItemIndex)
            {
                var index = _placeholders.Count;
                _placeholders.Add(new VariableContext<Context>(index < Count ? GetBaseItem(index) : null));
            }
            return _placeholders[collectionItemIndex];
        }

        protected override void EnableImpl()
        {
            // The guard keeps a second Enable from enabling the items again; DisableImpl is
            // guarded the same way.
            if (_enabled) return;
            _enabled = true;
            for (var i = 0; i < Count; i++)
                SetItemEnabled(GetBaseItem(i), true);
        }

        protected override void DisableImpl()
        {
            if (!_enabled) return;
            _enabled = false;
            for (var i = 0; i < Count; i++)
                SetItemEnabled(GetBaseItem(i), false);
        }

        protected void SetItemEnabled(Context item, bool enabled)
        {
            if (item == null) return;
            if (enabled)
                ((IContext)item).Enable();
            else
                ((IContext)item).Disable();
        }

        protected void RaiseInsert(int index, Context item)
        {
            // The item is enabled before listeners hear of it, but only while the collection is
            // enabled.
            if (_enabled) SetItemEnabled(item, true);
            if (OnItemInsert != null) OnItemInsert(index, item);
            RaiseChanged();
        }

        protected void RaiseRemove(int index, Context item)
        {
            if (_enabled) SetItemEnabled(item, false);
            if (OnItemRemove != null) OnItemRemove(index);
            RaiseChanged();
        }

        protected void RaiseRangeInsert(int index, IList<Context> items)
        {
            if (_enabled)
                foreach (var item in items) SetItemEnabled(item, true);
            // Listeners get a new list of IContext, not the caller's list.
            if (OnItemsRangeInsert != null) OnItemsRangeInsert(index, items.Cast<IContext>().ToList());
            RaiseChanged();
        }

        protected void RaiseClear(IList<Context> removed)
        {
            if (_enabled)
                foreach (var item in removed) SetItemEnabled(item, false);
            if (OnItemsClear != null) OnItemsClear();
            RaiseChanged();
        }

        /// <summary>
        /// Updates the count and the item slots, then tells the listeners.
        /// </summary>
        protected void RaiseChanged()
        {
            for (var i = 0; i < _placeholders.Count; i++)
                _placeholders[i].SetValue(i < Count ? GetBaseItem(i) : null);
            // Example: selection 4 and three items left gives -1 and fires OnSelectionChange. A
            // selection below the count stays as it is.
            if (_selectedIndex >= Count)
                SelectedIndex = -1;
            _itemsCount.Set(Count);
            if (OnItemsChanged != null)
                OnItemsChanged();
        }
    }

    public class Collection<T> : Collection, IEnumerable<T> where T : Context
    {
        private readonly List<T> _items = new List<T>();

        public override int Count
        {
            get { return _items.Count; }
        }

        public new T this[int index]
        {
            // Unlike GetBaseItem, which returns null out of range, this indexer throws for a bad
            // index.
            get { return _items[index]; }
        }

        public IList<T> Items
        {
            get { return _items.AsReadOnly(); }
        }

        public override Context GetBaseItem(int index)
        {
            return index >= 0 && index < _items.Count ? _items[index] : null;
        }

        public void Add(T item)
        {
            Insert(_items.Count, item);
        }

        public void AddRange(IEnumerable<T> items)
        {
            var list = items.ToList();
            // Adding nothing fires no event. Otherwise a single range event covers all the new
            // items.
            if (list.Count == 0) return;
            var index = _items.Count;
            _items.AddRange(list);
            RaiseRangeInsert(index, list.Cast<Context>().ToList());
        }

        public void Insert(int index, T item)
        {
            _items.Insert(index, item);
            RaiseInsert(index, item);
        }

        public bool Remove(T item)
        {
            var index = _items.IndexOf(item);
            if (index < 0) return false;
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            var item = _items[index];
            _items.RemoveAt(index);
            RaiseRemove(index, item);
        }

        public void Clear()
        {
            // Clearing an empty collection fires no event.
            if (_items.Count == 0) return;
            var removed = _items.Cast<Context>().ToList();
            _items.Clear();
            RaiseClear(removed);
        }

        /// <summary>
        /// Replaces the content; null leaves it empty.
        /// </summary>
        public void Set(IEnumerable<T> items)
        {
            var list = items == null ? new List<T>() : items.ToList();
            // Example: two items replaced by three fire one clear event and one range insert at 0,
            // so OnItemsChanged fires twice. If both are empty, nothing fires.
            if (_items.Count == 0 && list.Count == 0) return;
            var removed = _items.Cast<Context>().ToList();
            _items.Clear();
            if (removed.Count > 0)
                RaiseClear(removed);
            _items.AddRange(list);
            if (list.Count > 0)
                RaiseRangeInsert(0, list.Cast<Context>().ToList());
        }

        /// <summary>
        /// Each setter gets the item at its position (null past the end) and returns the item to
        /// keep there, so existing items are updated in place; items past the setters are removed.
        /// </summary>
        public void Set2(IEnumerable<Func<T, T>> setters)
        {
            var list = setters == null ? new List<Func<T, T>>() : setters.ToList();
            for (var i = 0; i < list.Count; i++)
            {
                var old = i < _items.Count ? _items[i] : null;
                var item = list[i](old);
                // Past the end, the setter gets null and its result is inserted, which appends at
                // index i.
                if (old == null)
                    Insert(i, item);
                else if (!ReferenceEquals(old, item))
                {
                    RemoveAt(i);
                    Insert(i, item);
                }
            }
            // Leftover items are removed from the end, so the indices still to be removed stay
            // valid. Example: three items and two setters that keep theirs fire one remove, for
            // index 2.
            while (_items.Count > list.Count)
                RemoveAt(_items.Count - 1);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
