using System;
using System.Collections.Generic;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Common.Contextes.Tabs
{
	/// <summary>
	/// The top row of tabs of a form; a slot may be null. A category goes to the first tab that
	/// accepts it. With disableInactiveTabs only the selected tab is enabled, else every tab is
	/// enabled with the row. DataChangedByUser carries the category of any tab the user picks.
	/// </summary>
	public class RootTabsContext<T> : SimpleContext, ITabContext<T> where T : IConvertible
	{
		public readonly IntProperty SelectedIndex = new IntProperty(-1);

		public event Action<T> DataChangedByUser;
		public event Action OnTabChanged;

		public readonly IList<ITabContext<T>> Tabs;

		private readonly bool _disableInactiveTabs;

		public RootTabsContext(bool disableInactiveTabs, params ITabContext<T>[] tabs)
		{
			_disableInactiveTabs = disableInactiveTabs;
			Tabs = Array.AsReadOnly(tabs);
			foreach (var tab in tabs)
				if (tab != null) tab.DataChangedByUser += OnDataChangedByUser;
		}

		public T Data
		{
			get { return Current != null ? Current.Data : default(T); }
		}

		private ITabContext<T> Current
		{
			get { return SelectedIndex.Value >= 0 && SelectedIndex.Value < Tabs.Count ? Tabs[SelectedIndex.Value] : null; }
		}

		public bool TrySetData(T cat)
		{
			for (var i = 0; i < Tabs.Count; i++)
			{
				if (Tabs[i] == null || !Tabs[i].TrySetData(cat)) continue;
				SetIndex(i);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The command a tab button sends with its index.
		/// </summary>
		public void SelectTab(object index)
		{
			var i = Convert.ToInt32(index);
			if (i == SelectedIndex.Value || i < 0 || i >= Tabs.Count || Tabs[i] == null) return;
			SetIndex(i);
			OnDataChangedByUser(Tabs[i].Data);
		}

		private void SetIndex(int index)
		{
			if (index == SelectedIndex.Value) return;
			var old = Current;
			SelectedIndex.Set(index);
			if (Enabled && _disableInactiveTabs)
			{
				if (old != null) old.Disable();
				Current.Enable();
			}
			if (OnTabChanged != null)
				OnTabChanged();
		}

		private void OnDataChangedByUser(T cat)
		{
			if (DataChangedByUser != null)
				DataChangedByUser(cat);
		}

		protected override void EnableChildren()
		{
			foreach (var tab in Tabs)
				if (tab != null && (!_disableInactiveTabs || tab == Current)) tab.Enable();
		}

		protected override void DisableChildren()
		{
			foreach (var tab in Tabs)
				if (tab != null) tab.Disable();
		}
	}
}
