/*
 * Form context for the black market, with five tab child contexts of which only one is enabled at
 * a time. The opening State can request a tab and list missing resources or construction blocks.
 * From these, OnEnabled steers the form either to owned items that supply a missing resource or to
 * the items tab with resource filters. Refresh picks the tab and writes it to TabIndex.
 * ChangeTabIndex then swaps the active child, disables the previous one, and updates the discount
 * target and the resource header. ResourceContext must be assigned before any tab switch, because
 * ChangeTabIndex uses it without a null check.
 */
namespace Assets.ViewModel.Base.Forms.BlackMarket
{
	using System.Collections.Generic;
	using Common.Contextes;
	using Common.Contextes.Core;
	using Controls;
	using Gameplay;
	using Gameplay.Common;
	using Gameplay.Quests.Completions;
	using Gameplay.Shop;
	using Gameplay.Shop.BlackMarket.Data;
	using Gameplay.Static;

	public class BlackMarketContext : FormContext<BlackMarketContext.State>
	{
		/// <summary>
		/// Passed when the form opens; a null TabToOpen lets Refresh choose a tab.
		/// </summary>
		public new class State
		{
			public Tab? TabToOpen;
			public Resources MissingResources;
			public int MissingConstructionBlocks;
			public int? VisibilityGroup;
			public BlackMarketTroopsContext.State TroopsState = new BlackMarketTroopsContext.State();
			public BlackMarketItemsContext.State ItemsState = new BlackMarketItemsContext.State();
		}

		public enum Tab
		{
			Items,
			Troops,
			Hospital,
			ProtoCrystals,
			OwnItems
		}

		public readonly BlackMarketItemsContext Items;
		public readonly BlackMarketTroopsContext Troops;
		public readonly Hospital.HospitalTabContext Hospital;
		public readonly BlackMarketProtoCrystalsContext ProtoCrystals;
		public readonly BlackMarketOwnItemsContext OwnItems;

		private IContext _currentTab;
		private Tab? _lastTab;

		/// <summary>
		/// Starts at -1, which matches no tab.
		/// </summary>
		public readonly IntProperty TabIndex = new IntProperty(-1);
		public readonly IntProperty OwnItemsCount = new IntProperty();
		public readonly BlackMarketDiscountContext DiscountContext = new BlackMarketDiscountContext();

		public BlackMarketContext() : this(null, null, null, null, null)
		{
		}

		/// <summary>
		/// Any tab may be injected; each null argument is replaced by a new default instance.
		/// </summary>
		public BlackMarketContext(BlackMarketItemsContext items, Hospital.HospitalTabContext hospitalTroops, BlackMarketProtoCrystalsContext crystals, BlackMarketOwnItemsContext ownItems, BlackMarketTroopsContext troops)
		{
			this.Items = items ?? new BlackMarketItemsContext();
			this.Troops = troops ?? new BlackMarketTroopsContext();
			this.Hospital = hospitalTroops ?? new Hospital.HospitalTabContext();
			this.ProtoCrystals = crystals ?? new BlackMarketProtoCrystalsContext();
			this.OwnItems = ownItems ?? new BlackMarketOwnItemsContext();
		}

		public HeaderResourcesContext ResourceContext { get; set; }

		protected override void Initialize(UserReadContext user)
		{
			this._lastTab = null;
			this.CheckEmptyState();
			TitleText.SetLocalizedValue("forms-blackMarket-header");
		}

		protected override void Subscribe(UserReadContext user)
		{
			this.Subscriber.Enable(user.BlackMarket.ItemsChanged);
		}

		/// <summary>
		/// Only positive missing amounts of money, titanite or uranium are collected. MissingRes
		/// runs only when the opener supplied MissingResources.
		/// </summary>
		protected override void OnEnabled()
		{
			var resTypes = new List<int>();
			if (CurrentState.MissingResources != null)
			{
				if (CurrentState.MissingResources.Money > 0)
					resTypes.Add((int)ResourceTypeId.Money);

				if (CurrentState.MissingResources.Titanite > 0)
					resTypes.Add((int)ResourceTypeId.Titanite);

				if (CurrentState.MissingResources.Uranium > 0)
					resTypes.Add((int)ResourceTypeId.Uranium);

				this.MissingRes(resTypes);
			}

			this.DiscountContext.Expired += MarkAsDirty;
			this.TabIndex.OnChange += TabIndexOnChange;
		}

		protected override void OnDisabled()
		{
			this.DiscountContext.Expired -= MarkAsDirty;
			this.TabIndex.OnChange -= TabIndexOnChange;
			// Cleared so that re-enabling the form does not apply the same redirect again.
			CurrentState.MissingResources = null;
		}

		/// <summary>
		/// Decision order: open owned items when that tab was requested or a bought item supplies a
		/// missing resource. Otherwise open the items tab, and when only construction blocks are
		/// missing, select its items sub-tab. If all three resources are missing, the filter flags
		/// are left unchanged. Example: only titanite missing sets ShowMoney false, ShowTitanite
		/// true and ShowUranium false.
		/// </summary>
		protected virtual void MissingRes(List<int> resTypes)
		{
			var canShowOwnProtoCrystals = false;
			if (resTypes.Count != 0)
			{
				using (var user = Model.Base.AppModel.ReadUser())
				{
					canShowOwnProtoCrystals = this.HasResourceItems(user.BlackMarket.BoughtItems, resTypes);
				}
			}

			if (CurrentState.TabToOpen == Tab.OwnItems || canShowOwnProtoCrystals)
			{
				CurrentState.TabToOpen = Tab.OwnItems;
				return;
			}

			CurrentState.TabToOpen = Tab.Items;
			if (resTypes.Count == 0 && CurrentState.MissingConstructionBlocks != 0)
			{
				CurrentState.ItemsState.TabToOpen = BlackMarketItemsContext.Tab.Items;
				return;
			}

			CurrentState.ItemsState.VisibilityGroup = this.CurrentState.VisibilityGroup;
			if (resTypes.Count == 3)
			{
				return;
			}

			this.Items.ShowMoney.Set(resTypes.Contains((int)ResourceTypeId.Money));
			this.Items.ShowTitanite.Set(resTypes.Contains((int)ResourceTypeId.Titanite));
			this.Items.ShowUranium.Set(resTypes.Contains((int)ResourceTypeId.Uranium));
		}

		private void ChangeTabIndex()
		{
			IContext oldTab = this._currentTab;
			var tabIndex = (Tab)this.TabIndex.Value;
			this._lastTab = tabIndex;
			CurrentState.TabToOpen = this._lastTab;
			// The resource header is extended only on the proto crystals tab.
			this.ResourceContext.IsExtended.Set(tabIndex == Tab.ProtoCrystals);
			switch (tabIndex)
			{
				case Tab.Items:
					this._currentTab = this.Items;
					this.Items.Set(this.CurrentState.ItemsState);
					break;
				case Tab.Troops:
					this.Troops.Set(this.CurrentState.TroopsState);
					this._currentTab = this.Troops;
					break;
				case Tab.Hospital:
					this.Hospital.Set(false);
					this._currentTab = this.Hospital;
					break;
				case Tab.ProtoCrystals:
					this._currentTab = this.ProtoCrystals;
					break;
				case Tab.OwnItems:
					this._currentTab = this.OwnItems;
					break;
				default:
					throw new System.InvalidOperationException("Tab doesn't exists");
			}

			// The previous tab is disabled only when it differs from the new one, so a tab that is
			// selected again is not disabled and then re-enabled.
			if (!ReferenceEquals(oldTab, this._currentTab) && oldTab != null)
			{
				oldTab.Disable();
			}
			this.DiscountContext.SetTargetForDiscount(tabIndex);
			this._currentTab.Enable();
		}

		protected override void Refresh(UserReadContext user)
		{
			// Throws only while the app is active and static data has not been loaded.
			if (Model.Base.AppModel.IsActive && StaticData.Current == null)
			{
				throw new System.InvalidOperationException("Cannot init BlackMarket without StaticData");
			}

			this.CheckEmptyState();
			if (this.CurrentState.TabToOpen == null)
			{
				// By default the form opens owned items when the user has bought any, and the item
				// shop otherwise.
				this.CurrentState.TabToOpen = user.BlackMarket.BoughtItems.Count > 0 ? Tab.OwnItems : Tab.Items;
			}

			// When Set returns false, the tab is switched directly here; otherwise the switch is
			// left to the OnChange handler subscribed in OnEnabled.
			if (!this.TabIndex.Set((int) this.CurrentState.TabToOpen.Value))
			{
				this.ChangeTabIndex();
			}
			// Opening on the hospital tab does not count toward the open-black-market quest.
			if (this.TabIndex.Value != (int) Tab.Hospital)
			{
				QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenBlackMarket);
			}
			this.OwnItemsCount.Set(user.BlackMarket.GetAllItemsCount());
		}

		/// <summary>
		/// The current tab is enabled and disabled together with the form.
		/// </summary>
		protected override void EnableChildren()
		{
			if (this._currentTab != null)
				this._currentTab.Enable();

			base.EnableChildren();
		}

		protected override void DisableChildren()
		{
			if (this._currentTab != null)
				this._currentTab.Disable();

			base.DisableChildren();
		}

		private void TabIndexOnChange()
		{
			this.ChangeTabIndex();
		}

		/// <summary>
		/// Each item is classified by one resource, checked in the order uranium, titanite, money,
		/// and a later match overwrites an earlier one. An item with both uranium and money
		/// therefore counts only as money. Items with no static entry are skipped. Items without
		/// resource data keep -1, which never matches a requested type.
		/// </summary>
		private bool HasResourceItems(IEnumerable<UserBlackMarketItem> items, List<int> resTypes)
		{
			foreach (var item in items)
			{
				var itemLink = StaticData.Current.BlackMarketData.GetType((int) item.TypeId);
				if (itemLink == null)
					continue;

				var itemType = (ResourceTypeId)(-1);
				if (itemLink.ResourcesData != null)
				{
					if (itemLink.ResourcesData.Resources.Uranium > 0)
					{
						itemType = ResourceTypeId.Uranium;
					}

					if (itemLink.ResourcesData.Resources.Titanite > 0)
					{
						itemType = ResourceTypeId.Titanite;
					}

					if (itemLink.ResourcesData.Resources.Money > 0)
					{
						itemType = ResourceTypeId.Money;
					}
				}

				if (resTypes.Contains((int)itemType))
				{
					return true;
				}

			}
			return false;
		}
	}
}
