/*
 * Drives the unit shop form. It holds five tab contexts, one for each of four troop groups plus a
 * queue tab, and picks the selected one by the integer TabIndex. Refresh reads the requested tab
 * from the form state and moves TabIndex to it. The change handler then disables the previous tab,
 * selects the new one, tells the wizard, enables it and writes the tab back into the state.
 * Enabling and disabling the form is passed on only to the selected tab.
 */
using System;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Forms.UnitShop
{
	public class UnitShopContext : FormContext<UnitShopContext.State>
	{
		/// <summary>
		/// Numeric values are the TabIndex values, and TabIndexOnChange casts the index to this
		/// enum, so 0 to 4 are the only indexes it accepts.
		/// </summary>
		public enum Tab
		{
			Infantry = 0,
			Armoured = 1,
			Artillery = 2,
			Aerospace = 3,
			Queue = 4
		}

		public class State
		{
			public int? ScrollToSceneObjectTypeId;

			public Tab? TabToOpen = Tab.Infantry;
		}

		private IContext _currentTab;

		public readonly UnitShopTabContext Infantry = new UnitShopTabContext(Tab.Infantry);

		public readonly UnitShopTabContext Armoured = new UnitShopTabContext(Tab.Armoured);

		public readonly UnitShopTabContext Artillery = new UnitShopTabContext(Tab.Artillery);

		public readonly UnitShopTabContext Aerospace = new UnitShopTabContext(Tab.Aerospace);

		public readonly UnitShopQueueTabContext Queue = new UnitShopQueueTabContext();

		public readonly IntProperty TabIndex = new IntProperty();


		public UnitShopContext()
		{
		}

		protected override void Initialize(UserReadContext user)
		{
			CheckEmptyState();
			TabIndex.OnChange += new NotifyPropertyChanged(TabIndexOnChange);
			TitleText.SetLocalizedValue("forms-unitShop-headerTitle");
			if (!AppModel.IsActive)
			{
				MarkAsDirty();
			}
		}

		protected override void Refresh(UserReadContext user)
		{
			if (AppModel.IsActive && StaticData.Current == null)
			{
				throw new InvalidOperationException("Cannot init UntiShop without StaticData");
			}
			CheckEmptyState();
			if (CurrentState.TabToOpen.HasValue)
			{
				// For example, TabToOpen Queue gives 4. If TabIndex already holds 4, no Set
				// happens, so the handler is called directly to redo the disable, switch and
				// enable.
				int tabIndex = (int)CurrentState.TabToOpen.Value;
				if (tabIndex != TabIndex)
				{
					TabIndex.Set(tabIndex);
				}
				else
				{
					TabIndexOnChange();
				}
			}
		}

		private void TabIndexOnChange()
		{
			var tab = (Tab)TabIndex.Value;
			// Written back so that a later Refresh reopens the same tab.
			CurrentState.TabToOpen = tab;
			if (_currentTab != null)
			{
				_currentTab.Disable();
			}
			switch (tab)
			{
			case Tab.Infantry:
				_currentTab = Infantry;
				break;
			case Tab.Armoured:
				_currentTab = Armoured;
				break;
			case Tab.Artillery:
				_currentTab = Artillery;
				break;
			case Tab.Aerospace:
				_currentTab = Aerospace;
				break;
			case Tab.Queue:
				_currentTab = Queue;
				break;
			default:
				throw new InvalidOperationException("Tab doesn't exists");
			}
			// The wizard hears of the new tab before that tab is enabled.
			AppViewModel.MainScene.Context.Wizard.Utils.UnitShopCheckTab(tab);
			if (_currentTab != null)
			{
				_currentTab.Enable();
			}
		}

		protected override void EnableChildren()
		{
			if (_currentTab != null)
			{
				_currentTab.Enable();
			}
		}

		protected override void DisableChildren()
		{
			if (_currentTab != null)
			{
				_currentTab.Disable();
			}
		}
	}
}
