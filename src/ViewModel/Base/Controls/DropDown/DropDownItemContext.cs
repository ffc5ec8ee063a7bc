/*
 * Represents one drop-down entry with its text (localized by default), its source index and a
 * selection flag. A click marks the entry selected and reports its index through OnClick.
 */
using System;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Controls.DropDown
{
    public class DropDownItemContext : SimpleContext
    {
        public DropDownItemContext(string value, int index, bool useLocalization = true)
        {
            Selected = new BoolProperty();
            TextValue = new StringProperty();

            TextValue.Set(!useLocalization ? value : Localizer.Instance.Localize(value));
            Index = index;
        }

        public Action<int> OnClick;

	    public readonly BoolProperty Selected;
	    public readonly StringProperty TextValue;
        public int Index { get; private set; }

        public void OnClickCallback()
        {
            // The entry marks itself selected before the callback, and the owning DropDownContext
            // then resets the flags of all items.
            Selected.Set(true);

            if (OnClick != null)
                OnClick(Index);
        }
    }
}
