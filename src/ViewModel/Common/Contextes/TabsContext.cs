using System;
using System.Collections;
using System.Collections.Generic;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Common.Contextes
{
	/// <summary>
	/// A row of tabs, one child context each; only the tab at Index is enabled while the tabs
	/// are. Index changes raise OnTabIndexChange, and those the user makes also
	/// OnTabIndexChangeByUser.
	/// </summary>
	public class TabsContext : SimpleContext, IEnumerable<IContext>
	{
		public readonly IntProperty SelectedIndex = new IntProperty();

		public event Action OnTabIndexChange;
		public event Action OnTabIndexChangeByUser;

		private readonly IContext[] _tabs;

		public TabsContext(params IContext[] tabs)
		{
			_tabs = tabs;
		}

		public TabsContext(IEnumerable<IContext> tabs) : this(new List<IContext>(tabs).ToArray())
		{
		}

		public int Count
		{
			get { return _tabs.Length; }
		}

		public IContext this[int index]
		{
			get { return _tabs[index]; }
		}

		public IEnumerator<IContext> GetEnumerator()
		{
			return ((IEnumerable<IContext>)_tabs).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public int Index
		{
			get { return SelectedIndex.Value; }
			set
			{
				if (value == SelectedIndex.Value) return;
				var old = SelectedIndex.Value >= 0 && SelectedIndex.Value < _tabs.Length ? _tabs[SelectedIndex.Value] : null;
				SelectedIndex.Set(value);
				if (Enabled)
				{
					if (old != null) old.Disable();
					if (value >= 0 && value < _tabs.Length && _tabs[value] != null) _tabs[value].Enable();
				}
				if (OnTabIndexChange != null)
					OnTabIndexChange();
			}
		}

		/// <summary>
		/// The command a tab button sends with its index.
		/// </summary>
		public void SelectTab(object index)
		{
			var i = Convert.ToInt32(index);
			if (i == Index) return;
			Index = i;
			if (OnTabIndexChangeByUser != null)
				OnTabIndexChangeByUser();
		}

		protected override void EnableChildren()
		{
			var index = Index;
			if (index >= 0 && index < _tabs.Length && _tabs[index] != null)
				_tabs[index].Enable();
		}

		protected override void DisableChildren()
		{
			foreach (var tab in _tabs)
				if (tab != null) tab.Disable();
		}
	}
}
