/*
 * Base form for the black market. A derived class supplies one tab context per FormTab, and the
 * constructor gathers them into a RootTabsContext keyed by Categories. When the user changes the
 * category, CategotyIndex and the stored State are updated, so each Refresh reopens that category
 * through RootTabs.TrySetData. Tabs push help text up through their OnCategoryChange event, which
 * replaces the default text set in Initialize.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{

	public abstract class BlackMarketBaseContext : FormContext<BlackMarketBaseContext.State>
	{

		/// <summary>
		/// Carries the category the form opens on; the parameterless constructor defaults it to
		/// AttackingTroops.
		/// </summary>
		public class State
		{
			public Categories CategoryToOpen;

			public State() : this(Categories.AttackingTroops)
			{

			}

			public State(Categories categoriesToOpen)
			{
				CategoryToOpen = categoriesToOpen;
			}
		}

		public enum FormTab
		{
			Items,
			Troops,
			Hospital,
			ProtoCrystals,
			Resources,
			Hero
		}

		public interface IBMTabContext : IContext, ITabContext<Categories>
		{
			event Action<string> OnCategoryChange;
		}

		public readonly RootTabsContext<Categories> RootTabs;

		protected abstract IBMTabContext CreateItemsTab();

		protected abstract IBMTabContext CreateTroopslTab();

		protected abstract IBMTabContext CreateHospitalTab();

		protected abstract IBMTabContext CreateProtoCrystalsTab();

		protected abstract IBMTabContext CreateResourcesTab();

		protected abstract IBMTabContext CreateHeroTab();

		public readonly IntProperty CategotyIndex = new IntProperty();

		protected BlackMarketBaseContext()
		{
			CheckEmptyState();
			// Enum.GetValues returns the values sorted by numeric value, so array slot i holds the
			// tab for the i-th FormTab and the enum order fixes the tab order.
			var tabValues = (FormTab[])Enum.GetValues(typeof(FormTab));
			var tabContexts = new ITabContext<Categories>[tabValues.Length];

			for (var i = 0; i < tabValues.Length; i++)
			{
				var tabContext = GetTabContext(tabValues[i]);

				// A factory that returns null leaves that slot null in the array passed to
				// RootTabs, rather than shifting the later tabs down.
				if (tabContext == null)
					continue;

				tabContext.OnCategoryChange += SetHelpText;
				tabContexts[i] = tabContext;
			}

			RootTabs = new RootTabsContext<Categories>(false, tabContexts);
			RootTabs.DataChangedByUser += OnCategoryChange;
			RootTabs.OnTabChanged += OnTabIndexChange;
		}

		protected override void Initialize(UserReadContext user)
		{
			HelpText.Set(ScriptLocalization.controls.wizardPopup_blackMarketInfo);
		}

		public void SetHelpText(string text)
		{
			HelpText.Set(text);
		}

		protected virtual void OnTabIndexChange()
		{

		}

		protected virtual void OnCategoryChange(Categories category)
		{
			CategotyIndex.Set((int)category);
			// Storing the choice in the state is what lets Refresh restore the same category
			// later.
			CurrentState.CategoryToOpen = category;
		}

		protected override void Refresh(UserReadContext user)
		{
			CheckEmptyState();
            // Missing static data is tolerated only while the application model is not active.
            if (Model.AppModel.IsActive && StaticData.Current == null)
				throw new InvalidOperationException("Cannot init BlackMarket without StaticData");

			// Opening straight to the Hospital category does not count toward the OpenBlackMarket
			// quest completion.
			if (CurrentState.CategoryToOpen != Categories.Hospital)
				QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenBlackMarket, 0);

			RootTabs.TrySetData(CurrentState.CategoryToOpen);
		}

		/// <summary>
		/// Maps a tab to its factory; an unlisted value yields null, which the constructor skips.
		/// </summary>
		protected IBMTabContext GetTabContext(FormTab category)
		{
			switch (category)
			{
				case FormTab.Hero:
					return CreateHeroTab();
				case FormTab.Items:
					return CreateItemsTab();
				case FormTab.Troops:
					return CreateTroopslTab();
				case FormTab.Hospital:
					return CreateHospitalTab();
				case FormTab.Resources:
					return CreateResourcesTab();
				case FormTab.ProtoCrystals:
					return CreateProtoCrystalsTab();
				default:
					return null;
			}
		}
	}
}
