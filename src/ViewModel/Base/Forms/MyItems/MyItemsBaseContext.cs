/*
 * Holds the My Items form's root tabs and keeps the chosen category in the form state. The
 * constructor asks the abstract Create methods for one tab per FormTab value. RootTabs reports tab
 * changes made by the user back into CurrentState.Category. Refresh then reselects that category,
 * or falls back to a default.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Forms.BlackMarket;
using System;

namespace Assets.ViewModel.Base.Forms.MyItems
{
	public abstract class MyItemsBaseContext : FormContext<MyItemsBaseContext.State>
	{
		public readonly RootTabsContext<Categories> RootTabs;

		protected MyItemsBaseContext()
		{
			// Tabs are built in FormTab declaration order, Active through Misc. The Create methods
			// run inside this base constructor, before any derived constructor body, so they must
			// not rely on state a subclass sets there.
			var tabs = Enum.GetValues(typeof (FormTab)) as FormTab[];
			var tabsContext = new ITabContext<Categories>[tabs.Length];
			for (var index = 0; index < tabs.Length; index++)
			{
				tabsContext[index] = GetTabContext(tabs[index]);
			}
			RootTabs = new RootTabsContext<Categories>(true, tabsContext);
			RootTabs.DataChangedByUser += OnCategoryChange;
		}

		protected override void Refresh(UserReadContext user)
		{
			CheckEmptyState();
			// If the tabs reject the stored category, the default category is selected instead.
			if (!RootTabs.TrySetData(CurrentState.Category))
			{
				RootTabs.TrySetData(GetDefaultCategory());
			}
		}

		/// <summary>
		/// A FormTab value that the switch does not cover yields null.
		/// </summary>
		protected ITabContext<Categories> GetTabContext(FormTab category)
		{
			switch (category)
			{
				case FormTab.Misc:		return CreateMiscTab();
				case FormTab.Units:		return CreateUnitsTab();
				case FormTab.Sector:		return CreateSectorTab();
				case FormTab.Active:	return CreateActiveTab();
				case FormTab.Resources:	return CreateResourcesTab();
			}
			return null;
		}

		/// <summary>
		/// Walks as many RootTabs.Tabs entries as FormTab has values and returns the Data of the
		/// first one that is an ITabContext; ActiveItems is returned only if none qualify.
		/// </summary>
		private Categories GetDefaultCategory()
		{
			var count = Enum.GetValues(typeof(FormTab)).Length;
			for (var index = 0; index < count; index++)
			{
				var tab = RootTabs.Tabs[index] as ITabContext<Categories>;
				if (tab != null) return tab.Data;
			}
			return Categories.ActiveItems;
		}

		private void OnCategoryChange(Categories category)
		{
			// Storing the choice in CurrentState lets the next Refresh reselect the same tab.
			CurrentState.Category = category;
		}

		protected abstract ITabContext<Categories> CreateMiscTab();
		protected abstract ITabContext<Categories> CreateUnitsTab();
		protected abstract ITabContext<Categories> CreateSectorTab();
		protected abstract ITabContext<Categories> CreateActiveTab();
		protected abstract ITabContext<Categories> CreateResourcesTab();

		protected enum FormTab
		{
			Active,
			Units,
			Sector,
			Resources,
			Misc
		}


		public class State
		{
			public Categories Category;

			/// <summary>
			/// A new state starts on ActiveItems.
			/// </summary>
			public State() : this(Categories.ActiveItems)
			{
			}

			public State(Categories category)
			{
				Category = category;
			}
		}
	}
}
