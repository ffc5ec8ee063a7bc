/*
 * A single star in the rating row. It remembers its position and reports it through
 * OnSelectionChanged when clicked, while the owner decides whether it is selected by calling
 * OnSelect.
 */
using System;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Popups
{
    public class RateStarContext : SimpleContext
    {
        public readonly BoolProperty Selected = new BoolProperty();

        private int _index;
        public Action<int> OnSelectionChanged;

        public void Set(int index)
        {
            _index = index;
        }

        public void OnSelect(bool value)
        {
            Selected.Set(value);
        }

        public void OnClick()
        {
            // With no handler attached, a click does nothing.
            if (OnSelectionChanged != null)
                OnSelectionChanged(_index);
        }
    }
}
