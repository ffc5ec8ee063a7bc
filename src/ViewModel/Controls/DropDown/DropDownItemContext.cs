/*
 * Wraps one list entry. The constructor stores the localized form of the given key, and
 * OnClickCallback passes that text and the entry's position to OnClick, doing nothing when OnClick
 * is unset.
 */
using System;

using Assets.Model.Common.Localization;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Controls.DropDown
{
  public class DropDownItemContext : SimpleContext
  {
    private readonly int _index;

    public readonly StringProperty TextValue = new StringProperty();

    public Action<string, int> OnClick;

    public DropDownItemContext(string value, int index)
    {
      TextValue.Set(Localizer.Instance.Localize(value));
      _index = index;
    }

    public void OnClickCallback()
    {
      if (OnClick != null)
        OnClick(TextValue.Value, _index);
    }
  }
}
