/*
 * Drives a selectable list. Set turns an array of text keys into DropDownList item contexts, wires
 * each one to OnSelectItem, and selects the first entry. SetIndex sets Index, copies the chosen
 * item's text into CurrValue and closes the list, while OnOpenClick toggles DropDownVisibility.
 * Item clicks reach OnSelectItem, which selects the entry and then queues OnItemSelected. Enabling
 * selects entry 0 again, and disabling closes the list.
 */
using System;

using Assets.Model.Common.Events;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Controls.DropDown
{
  public class DropDownContext : SimpleContext
  {
    public DropDownContext()
    {
    }

    private const int DefaultIndex = 0;

    public readonly Collection<DropDownItemContext> DropDownList = new Collection<DropDownItemContext>();

    public readonly StringProperty CurrValue = new StringProperty();

    public readonly BoolProperty DropDownVisibility = new BoolProperty();

    public int Index;

    public EventNoExcept OnItemSelected = new EventNoExcept();

    private string[] _dropDownItems;

    public void Set(string[] dropDownItems)
    {
      if (dropDownItems.Length == 0)
        return;
      _dropDownItems = dropDownItems;
      CollectionUtils.Set(DropDownList, dropDownItems, 
        (name, i) =>
          {
            var item = new DropDownItemContext(dropDownItems[i], i);
            item.OnClick += OnSelectItem;
            return item;
          });
      SetIndex(DefaultIndex);
    }

    protected override void OnEnabled()
    {
      SetIndex(DefaultIndex);
    }

    protected override void OnDisabled()
    {
      DropDownVisibility.Set(false);
    }

    public void SetIndex(int index)
    {
      // Out-of-range requests are dropped silently. Before Set there are no items, and with three
      // items an index of 3 or higher leaves Index, CurrValue and visibility unchanged.
      if (_dropDownItems == null || _dropDownItems.Length <= index)
        return;
      Index = index;
      CurrValue.Set(DropDownList[index].TextValue);
      DropDownVisibility.Set(false);
    }

    public string GetStringByIndex(int index)
    {
      // Returns the raw key passed to Set, not the localized text held in CurrValue, and it needs
      // Set to have run first.
      return _dropDownItems[index];
    }

    public void OnOpenClick()
    {
      DropDownVisibility.Set(!DropDownVisibility.Value);
    }

    public void OnSelectItem(string textValue, int index)
    {
      SetIndex(index);
      if (OnItemSelected != null)
        OnItemSelected.Enqueue();
    }

    public void OnSelectItem(int index)
    {
      SetIndex(index);
      if (OnItemSelected != null)
        OnItemSelected.Enqueue();
    }
  }
}
