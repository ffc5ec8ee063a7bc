/*
 * Drives a drop-down list. Set builds item contexts from a string list or an index-keyed
 * dictionary, selects the requested index or else the first item, and shows the chosen text
 * through a format string in CurrValue. A click on an item goes through OnSelectItem, which
 * updates the selection flags and raises OnItemSelected. OnOpenClick toggles the list, and each
 * selection closes it. On enable the selection resets to the default index, or stays on the
 * current index when useIndexAsDefault is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Dependencies.Utility;

namespace Assets.ViewModel.Base.Controls.DropDown
{
    public class DropDownContext : SimpleContext
    {
		private int _index;
		private int _defaultIndex;
		private bool _useIndexAsDefault;
		/// <summary>
		/// Format for CurrValue with the item text as {0}; the parameterless constructor shows the
		/// text unchanged.
		/// </summary>
		private readonly string _format;
		
		public DropDownContext() : this("{0}") {}

		public readonly Collection<DropDownItemContext> DropDownList = new Collection<DropDownItemContext>();
		public readonly StringProperty CurrValue = new StringProperty();
		public readonly BoolProperty DropDownVisibility = new BoolProperty();

		public DropDownContext(string format)
		{
			_format = format;
		}

		public virtual int Index
		{
			get { return _index; }
			// Setting Index goes through SelectItem, so an index with no matching item leaves the
			// selection as it was.
			set { SelectItem(value); }
		}

		public virtual void SetIndex(int index)
		{
			SelectItem(index);
		}
		
		public virtual void Set(
			SmartIEnumerable<string> dropDownItems, 
			int index = 0, 
			bool useLocalization = true, 
			bool useIndexAsDefault = true,
			bool useEmptyItem = false,
			bool expanded = false)
		{
			dropDownItems.ForceIfNotCasted();

			// Null or empty input leaves the previous list and selection in place.
			if (dropDownItems.IsNull || dropDownItems.Count == 0)
				return;

			// GetNewItem reads _defaultIndex to mark the initially selected item, so it is
			// assigned before the items are built.
			_defaultIndex = index;
			_useIndexAsDefault = useIndexAsDefault;
			DropDownList.Set(GetItems(dropDownItems, useLocalization, useEmptyItem));
			// With useFirstAvailable, an unmatched index falls back to the first item, so index 5
			// in a three-item list selects the first entry.
			SetIndexImpl(_defaultIndex, true);
			// An expanded drop-down shows its list right away.
			if (expanded)
				DropDownVisibility.Set(true);
		}

		public void Set(SortedDictionary<int, string> dropDownItems, int index = 0, bool useLocalization = true, bool useIndexAsDefault = true)
		{
			if (dropDownItems == null || dropDownItems.Count == 0)
				return;

			_defaultIndex = index;
			_useIndexAsDefault = useIndexAsDefault;
			DropDownList.Set(GetItems(dropDownItems, useLocalization));
			SetIndexImpl(_defaultIndex, true);
		}

		protected override void OnEnabled()
		{
			SelectItem(!_useIndexAsDefault ? _index : _defaultIndex);
		}

		protected override void OnDisabled()
		{
			DropDownVisibility.Set(false);
		}

		private IEnumerable<DropDownItemContext> GetItems(SmartIEnumerable<string> dropDownItems, bool useLocalization, bool useEmptyItem)
		{
			// Item indices are the source positions, so skipped empty entries leave gaps rather
			// than renumbering; with useEmptyItem empty entries are listed too.
			for (int i = 0; i < dropDownItems.Count; i++)
			{
				var value = dropDownItems[i];
				if (useEmptyItem || !string.IsNullOrEmpty(value))
				{
					yield return GetNewItem(i, value, useLocalization);
				}
			}
		}

		private IEnumerable<DropDownItemContext> GetItems(IEnumerable<KeyValuePair<int, string>> dropDownItems, bool useLocalization)
		{
			foreach (var kvp in dropDownItems)
			{
				if (!string.IsNullOrEmpty(kvp.Value))
				{
					yield return GetNewItem(kvp.Key, kvp.Value, useLocalization);
				}
			}
		}

		private DropDownItemContext GetNewItem(int index, string value, bool useLocalization)
		{
			var item = new DropDownItemContext(value, index, useLocalization);
			item.Selected.Set(index == _defaultIndex);
			// Each item calls back into OnSelectItem with its own index.
			item.OnClick += OnSelectItem;
			return item;
		}

		private void SetIndexImpl(int index, bool useFirstAvailable = false)
		{
			if (DropDownList.Count == 0)
				return;

			// Lookup is by item Index, not list position, because skipped entries leave gaps.
			var itemContext = DropDownList.FirstOrDefault(i => i.Index == index) ?? (useFirstAvailable ? DropDownList.FirstOrDefault() : null);
			if (itemContext == null)
				return;

			_index = itemContext.Index;
			CurrValue.SetWithFormat(_format, itemContext.TextValue.Value);
			// Any successful selection also closes the list.
			DropDownVisibility.Set(false);
		}

		private void SelectItem(int index)
		{
			SetIndexImpl(index);

			// The flags follow _index after the attempt, so a failed lookup marks the previous
			// selection again.
			foreach (var itemContext in DropDownList)
				itemContext.Selected.Set(itemContext.Index == _index);
		}

		public void OnOpenClick()
		{
			DropDownVisibility.Set(!DropDownVisibility);
		}

		public void OnSelectItem(int index)
		{
			SelectItem(index);
			// OnItemSelected fires even when the index matched no item.
			if (OnItemSelected != null)
				OnItemSelected();
		}

		public event Action OnItemSelected;
	}
}
