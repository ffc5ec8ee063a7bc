/*
 * Item-level data context for an entry of an items source binding: it keeps the item's index and
 * selection state and forwards clicks to its ItemsSource. Setting ForceBindingsUpdate makes every
 * SetContext call rescan child bindings and refresh them, even when the context is unchanged.
 */
using System;
using Assets.Views.Common.Binding.Collections;
using UnityEngine;

namespace Assets.Views.Common.Binding.Core
{
    public class NguiItemDataContext : NguiVariableDataContext
    {
        public event Action OnSelectedChange;
        public bool ForceBindingsUpdate;
        private bool _selected;

        protected override bool UpdateBindingsOnContextUpdate
        {
            get { return ForceBindingsUpdate; }
        }

        public NguiItemsSourceBinding ItemsSource { get; set; }

        public bool Selected
        {
            get { return _selected; }
            private set
            {
                // The event fires only on an actual change, after the new value is stored.
                var callChange = value != _selected && OnSelectedChange != null;
                _selected = value;
                if (callChange)
                    OnSelectedChange();
            }
        }

        public int Index { get; private set; }

        protected virtual void OnClick()
        {
            if(ItemsSource != null)
                ItemsSource.OnSelectionChange(this.gameObject);
        }

        public void SetSelected(bool selected)
        {
            Selected = selected;
        }

        public void SetIndex(int index)
        {
            Index = index;
        }
    }
}
