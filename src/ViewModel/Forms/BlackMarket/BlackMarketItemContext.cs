/*
 * Builds the bindable display state for one black-market offer and runs its buy and use actions.
 * Set classifies the item once through BlackMarketItemHelper.GetItemType and fills the properties
 * that depend only on the item: visibility flags, titles and icons. Refresh then reads the user,
 * picks the New, Bought or Active state and sets the stock count. Boost items also subscribe to
 * normalized updates, which redraw the remaining boost time and mark the context dirty when it
 * reaches zero. Button handlers check price and limits and confirm in a popup before sending buy
 * or activate commands, whose callbacks mark the context dirty unless it is a resource kit.
 */
using System;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Popups;
using System.Linq;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.BlackMarket
{
	public class BlackMarketItemContext : RefreshableContext, ISettableContext<BlackMarketItemContext.Params>
	{
		/// <summary>
		/// The item's status for the current user. SetState picks it, and SetCurrStateVisibility
		/// maps it to IsNew, IsBought, IsActive and the text colour.
		/// </summary>
		protected enum State
		{
			New,
			Bought,
			Active
		}

		/// <summary>
		/// Input to Set. An entry whose Item is null is ignored completely.
		/// </summary>
		public struct Params
		{
			public Model.Gameplay.Shop.BlackMarket.Data.BlackMarketItem Item;
			public int Index;
			/// <summary>
			/// When true, construction-block items show their own count instead of the user's
			/// invitation construction blocks.
			/// </summary>
			public bool IsBoughtItem;
		}

		/// <summary>
		/// Raised only on the buy-and-use path, when the purchase command starts.
		/// </summary>
		public event Action OnBuyResKit;

		/// <summary>
		/// When true, StorageVisibility is on regardless of state or type.
		/// </summary>
		public bool ForceShowButton;

		public int Id { get; private set; }

		protected BlackMarketItemContext.State ItemState;

		/// <summary>
		/// Null when the helper cannot classify the item. Set then stops early, and SetState does
		/// nothing.
		/// </summary>
		protected BlackMarketItemHelper.ItemType? ItemType;

		/// <summary>
		/// Written by SetUiVisibility for production-acceleration and resource-kit items and read
		/// afterwards by SetItemTypeSpecificProperties.
		/// </summary>
		private ResourceTypeId _resourceTypeId;

		/// <summary>
		/// A gold crystal item keeps the storage area visible in the Bought or Active state even
		/// when it is free.
		/// </summary>
		private bool _isGoldCrystal;

		protected Model.Gameplay.Shop.BlackMarket.Data.BlackMarketItem Item;

		private bool _isBoughtItem;

		public readonly IntProperty ResourceId = new IntProperty();

		public readonly IntProperty ResourceIconId = new IntProperty();

		public readonly IntProperty AccelerationIconId = new IntProperty();

		public readonly IntProperty TextColorIndex = new IntProperty();

		public readonly BoolProperty IsResourceForSale = new BoolProperty();

		public readonly BoolProperty IsProductionAcceleration = new BoolProperty();

		public readonly BoolProperty IsFree = new BoolProperty();

		public readonly BoolProperty IsNew = new BoolProperty();

		public readonly BoolProperty IsBought = new BoolProperty();

		public readonly BoolProperty IsActive = new BoolProperty();

		public readonly BoolProperty StorageVisibility = new BoolProperty();

		public readonly BoolProperty StorageUseButtonVisibility = new BoolProperty();

		public readonly BoolProperty PriceVisibility = new BoolProperty();

		public readonly BoolProperty HeaderVisibility = new BoolProperty();

		public readonly BoolProperty SmallStokeVisibility = new BoolProperty();

		public readonly BoolProperty HasStock = new BoolProperty();

		public readonly BoolProperty IconBgVisibility = new BoolProperty();

		public readonly BoolProperty ResBoostDataBgVisibility = new BoolProperty();

		public readonly BoolProperty ResDataAndBoostBgVisibility = new BoolProperty();

		public readonly BoolProperty BoostBgVisibility = new BoolProperty();

		public readonly StringProperty ResourceAccelerationTitle = new StringProperty();

		public readonly StringProperty ResourceAccelerationValue = new StringProperty();

		public readonly StringProperty AmountInStock = new StringProperty();

		public readonly StringProperty BuyButtonText = new StringProperty();

		public readonly StringProperty UseButtonText = new StringProperty();

		public readonly StringProperty BuyAndUseButtonText = new StringProperty();

		public readonly StringProperty GroupHeaderText = new StringProperty();

		public readonly StringProperty Price = new StringProperty();

		public readonly StringProperty VipItemName = new StringProperty();

		public readonly StringProperty ConstructionBlockName = new StringProperty();

		public readonly ResourcesContext Resource = new ResourcesContext();

		public readonly StringProperty ResourceKitTitle = new StringProperty();

		public readonly BoolProperty ConstructionBlcoksVisibility = new BoolProperty();

		public readonly BoolProperty VipIconVisibility = new BoolProperty();

		public readonly BoolProperty VipActivatorIconVisibility = new BoolProperty();

		public readonly BoolProperty VipPointIconVisibility = new BoolProperty();

		public readonly IntProperty VipIconIndex = new IntProperty();

		public readonly BoolProperty IsShowVipItemInfo = new BoolProperty();

		public readonly BoolProperty HideButtons = new BoolProperty();

		/// <summary>
		/// The call order matters: SetUiVisibility must run before SetItemTypeSpecificProperties
		/// because it stores _resourceTypeId, which the titles use. If classification fails, Item
		/// and Id are already assigned but no display property is set.
		/// </summary>
		public void Set(BlackMarketItemContext.Params data)
		{
			if (data.Item == null)
			{
				return;
			}
			this._isBoughtItem = data.IsBoughtItem;
			this.Item = data.Item;
			this.Id = this.Item.Id;
			this.ItemType = BlackMarketItemHelper.GetItemType(data.Item);
			if (this.ItemType == null)
			{
				return;
			}
			this.SetUiVisibility(data.Item, this.ItemType.Value);
			// A missing price means the item is free. IsFree also feeds StorageVisibility.
			this.IsFree.Set(data.Item.Price == null);
			this.SetItemTypeSpecificProperties(data.Item, this.ItemType.Value);
			this.SetCurrTypeVisibility(this.ItemType.Value);
			this.SetHeaderVisibility(this.ItemType.Value, data.Index);
			BlackMarketItemHelper.ItemType? itemType = this.ItemType;
			// VIP activators are bought and used in one step, so they get the combined button
			// label.
			this.BuyButtonText.Set(Localizer.Instance.Localize((itemType.GetValueOrDefault() == BlackMarketItemHelper.ItemType.VipActivators && itemType != null) ? "forms-blackMarket-items-buttonBuyAndUse" : "forms-blackMarket-items-buttonBuy"));
			this._isGoldCrystal = BlackMarketItemHelper.IsGoldMoneyItem(this.Item);
		}

		/// <summary>
		/// Only items with resource boost data need the normalized updates that keep their
		/// countdown current.
		/// </summary>
		protected override void Subscribe(UserReadContext user)
		{
			if (this.Item == null || this.Item.ResourcesBoostData == null)
			{
				return;
			}
			this.Subscriber.EnableOnNormalized();
		}

		/// <summary>
		/// Price is updated only when the item has one, so a free item leaves Price as it was.
		/// </summary>
		protected override void Refresh(UserReadContext user)
		{
			if (this.Item == null)
			{
				return;
			}
			this.SetState(user);
			if (this.Item.Price != null)
			{
				this.Price.Set(this.Item.Price.GoldMoney);
			}
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			if (this.Item == null || this.Item.ResourcesBoostData == null)
			{
				return;
			}
			// The boost is looked up by a type id derived from the item. A null result means no
			// boost of that kind is running.
			Model.Gameplay.Common.ResourceMiningBoost miningBoost = user.ConstructionData.GetMiningBoost(user.ConstructionData.GetBoostTypeId(this.Item));
			if (miningBoost == null)
			{
				return;
			}
			this.UseButtonText.Set(DateFormatHelper.GetDateTimeString(miningBoost.LeftTime, DateFormatModes.Full, true, false));
			// At zero the context is marked dirty, so a full Refresh runs and SetState can move
			// the item out of the Active state.
			if (miningBoost.LeftTime.Equals(TimeSpan.Zero))
			{
				this.MarkAsDirty();
			}
		}

		private void SetUiVisibility(Model.Gameplay.Shop.BlackMarket.Data.BlackMarketItem item, BlackMarketItemHelper.ItemType itemType)
		{
			// Reset first because the context may be reused for another item. Only construction
			// boosts turn it back on.
			this.IconBgVisibility.Set(false);
			this.ResBoostDataBgVisibility.Set(item.ResourcesBoostData != null);
			this.ResDataAndBoostBgVisibility.Set(item.ResourcesData != null || item.BoostData != null);
			this.BoostBgVisibility.Set(item.BoostData != null);
			switch (itemType)
			{
			case BlackMarketItemHelper.ItemType.ResourcesProductionAcceleartion:
				// Without ResourcesBoostData, _resourceTypeId keeps whatever value it already
				// held.
				if (item.ResourcesBoostData != null)
				{
					this._resourceTypeId = BlackMarketItemHelper.GetResourceTypeId(item.ResourcesBoostData.Resources);
				}
				this.ResourceId.Set((int)this._resourceTypeId);
				this.ResourceIconId.Set(BlackMarketItemHelper.GetResourceItemIconId(this._resourceTypeId, item));
				return;
			case BlackMarketItemHelper.ItemType.ResourceKit:
				if (item.ResourcesData != null)
				{
					this._resourceTypeId = BlackMarketItemHelper.GetResourceTypeId(item.ResourcesData.Resources);
				}
				this.ResourceId.Set((int)this._resourceTypeId);
				this.ResourceIconId.Set(BlackMarketItemHelper.GetResourceItemIconId(this._resourceTypeId, item));
				return;
			case BlackMarketItemHelper.ItemType.ConstructionBoost:
				this.AccelerationIconId.Set(BlackMarketItemHelper.GetAccelerationBoostIconId(item));
				this.IconBgVisibility.Set(true);
				return;
			default:
				return;
			}
		}

		private void SetHeaderVisibility(BlackMarketItemHelper.ItemType type, int index)
		{
			// Only the first item in a list shows the group header.
			this.HeaderVisibility.Set(index == 0);
			if (type != BlackMarketItemHelper.ItemType.VipItems || type != BlackMarketItemHelper.ItemType.VipActivators || type != BlackMarketItemHelper.ItemType.VipPoints)
			{
				string groupTitle = BlackMarketItemHelper.GetGroupTitle(type);
				// An empty or missing group title gives empty text instead of a localized string.
				this.GroupHeaderText.Set(string.IsNullOrEmpty(groupTitle) ? string.Empty : Localizer.Instance.Localize(groupTitle));
			}
		}

		/// <summary>
		/// Active takes precedence over the other states. For example, an item with boost data and
		/// a running boost is Active even when its count is 0. Otherwise a count of 2 gives Bought
		/// and a count of 0 gives New. Bought and New both use the same Use label.
		/// </summary>
		protected virtual void SetState(UserReadContext user)
		{
			if (this.ItemType == null)
			{
				return;
			}
			int itemsCount = user.BlackMarket.GetItemsCount(this.Item.Id);
			if (this.Item.ResourcesBoostData != null)
			{
				Model.Gameplay.Common.ResourceMiningBoost miningBoost = user.ConstructionData.GetMiningBoost(user.ConstructionData.GetBoostTypeId(this.Item));
				if (miningBoost != null)
				{
					this.ItemState = BlackMarketItemContext.State.Active;
					this.UseButtonText.Set(DateFormatHelper.GetDateTimeString(miningBoost.LeftTime, DateFormatModes.Full, true, false));
					this.SetStokeAmountAndStorageButtonVisibility(user, this.Item, itemsCount);
					this.SetCurrStateVisibility(this.ItemState);
					return;
				}
			}
			if (itemsCount > 0)
			{
				this.ItemState = BlackMarketItemContext.State.Bought;
				this.UseButtonText.Set(Localizer.Instance.Localize("forms-blackMarket-items-buttonUse"));
			}
			else
			{
				this.ItemState = BlackMarketItemContext.State.New;
				this.UseButtonText.Set(Localizer.Instance.Localize("forms-blackMarket-items-buttonUse"));
			}
			this.SetStokeAmountAndStorageButtonVisibility(user, this.Item, itemsCount);
			this.SetCurrStateVisibility(this.ItemState);
		}

		protected void SetStokeAmountAndStorageButtonVisibility(UserReadContext user, Model.Gameplay.Shop.BlackMarket.Data.BlackMarketItem item, int count)
		{
			// The storage Use button is shown for resource boosts, resource kits and VIP points.
			// For VIP activators, SetCurrStateVisibility replaces this value afterwards.
			this.StorageUseButtonVisibility.Set(item.ResourcesBoostData != null || item.ResourcesData != null || item.VipPointsData != null);
			// For a construction-block offer that is not shown as a bought item, the displayed
			// count is the user's invitation construction blocks. For example, 5 blocks shows 5 in
			// stock and makes HasStock true even when the item count is 0.
			count = ((item.ConstructionPointsData != null && !this._isBoughtItem) ? user.Invitation.ConstructionBlocks : count);
			this.HasStock.Set(count > 0);
			this.AmountInStock.Set(Localizer.Instance.Localize("forms-blackMarket-items-inStock", new object[]
			{
				count
			}));
		}

		/// <summary>
		/// Each case reads the data section that matches its type, such as ResourcesBoostData for
		/// production acceleration or ConstructionPointsData for construction blocks.
		/// </summary>
		private void SetItemTypeSpecificProperties(Model.Gameplay.Shop.BlackMarket.Data.BlackMarketItem item, BlackMarketItemHelper.ItemType itemType)
		{
			switch (itemType)
			{
			case BlackMarketItemHelper.ItemType.ResourcesProductionAcceleartion:
				this.ResourceAccelerationTitle.Set(BlackMarketItemHelper.GetBoostTitle(item.ResourcesBoostData.DurationSeconds, this._resourceTypeId));
				this.ResourceAccelerationValue.Set(BlackMarketItemHelper.GetResourceBoostTitle(item));
				break;
			case BlackMarketItemHelper.ItemType.ResourceKit:
				this.ResourceKitTitle.Set(BlackMarketItemHelper.GetResourceKitTitle(item, this._resourceTypeId));
				break;
			case BlackMarketItemHelper.ItemType.ConstructionBlocks:
				// For example, a name "Blocks" with 50 points gives "Blocks: 50".
				this.ConstructionBlockName.Set(string.Format("{0}: {1}", this.Item.Name, item.ConstructionPointsData.ConstructionPoints));
				break;
			case BlackMarketItemHelper.ItemType.ConstructionBoost:
				this.ResourceAccelerationTitle.Set(Localizer.Instance.Localize("forms-blackMarket-items-constructionBoostHeader"));
				this.ResourceAccelerationValue.Set(BlackMarketItemHelper.GetConstructionTimeAcceleration(item));
				break;
			case BlackMarketItemHelper.ItemType.VipItems:
				// The icon index is the item id minus a base that depends on the type. Id 903
				// gives 3 here, 503 gives 3 for activators and 603 gives 3 for VIP points.
				this.VipIconIndex.Set(this.Item.Id - 900);
				this.ResourceAccelerationTitle.Set(this.Item.Name);
				this.VipItemName.Set(this.Item.Name);
				break;
			case BlackMarketItemHelper.ItemType.VipActivators:
				this.VipIconIndex.Set(this.Item.Id - 500);
				this.ResourceAccelerationTitle.Set(this.Item.Name);
				this.VipItemName.Set(this.Item.Name);
				break;
			case BlackMarketItemHelper.ItemType.VipPoints:
				this.VipIconIndex.Set(this.Item.Id - 600);
				this.ResourceAccelerationTitle.Set(this.Item.Name);
				this.VipItemName.Set(this.Item.Name);
				break;
			}
			// These flags are set for every type, so a reused context clears the icons left from
			// its previous item.
			this.ConstructionBlcoksVisibility.Set(itemType == BlackMarketItemHelper.ItemType.ConstructionBlocks);
			this.VipIconVisibility.Set(itemType == BlackMarketItemHelper.ItemType.VipItems);
			this.VipActivatorIconVisibility.Set(itemType == BlackMarketItemHelper.ItemType.VipActivators);
			this.VipPointIconVisibility.Set(itemType == BlackMarketItemHelper.ItemType.VipPoints);
			this.IsShowVipItemInfo.Set((itemType == BlackMarketItemHelper.ItemType.VipItems || itemType == BlackMarketItemHelper.ItemType.VipActivators || itemType == BlackMarketItemHelper.ItemType.VipPoints));
		}

		protected void SetCurrStateVisibility(BlackMarketItemContext.State state)
		{
			this.IsNew.Set(state == BlackMarketItemContext.State.New);
			this.IsBought.Set(state == BlackMarketItemContext.State.Bought);
			this.IsActive.Set(state == BlackMarketItemContext.State.Active);
			this.TextColorIndex.Set((state == BlackMarketItemContext.State.Active) ? 1 : 0);
			bool isBoughtOrActive = state == BlackMarketItemContext.State.Bought || state == BlackMarketItemContext.State.Active;
			// Storage shows when forced, when the item carries construction points, or when the
			// item is Bought or Active and is either a paid non-VIP item or a gold crystal. For
			// example, a free Bought resource kit that is not a gold crystal stays hidden.
			this.StorageVisibility.Set(this.ForceShowButton || (isBoughtOrActive && ((this.ItemType != BlackMarketItemHelper.ItemType.VipItems && !this.IsFree.Value) || this._isGoldCrystal)) || this.Item.ConstructionPointsData != null);
			BlackMarketItemHelper.ItemType? itemType = this.ItemType;
			// Activators show the storage Use button only when they are in stock. This relies on
			// HasStock being set first, which SetState does before calling here.
			if (itemType.GetValueOrDefault() == BlackMarketItemHelper.ItemType.VipActivators && itemType != null)
			{
				this.StorageUseButtonVisibility.Set(this.HasStock.Value);
			}
		}

		private void SetCurrTypeVisibility(BlackMarketItemHelper.ItemType itemType)
		{
			this.IsProductionAcceleration.Set((itemType == BlackMarketItemHelper.ItemType.ResourcesProductionAcceleartion || itemType == BlackMarketItemHelper.ItemType.ConstructionBoost));
			this.IsResourceForSale.Set((itemType == BlackMarketItemHelper.ItemType.ResourceKit));
		}

		/// <summary>
		/// VIP activators and construction blocks take the buy-and-use path, which includes the
		/// daily kit limit check. Every other type is confirmed and then bought without using it.
		/// </summary>
		private void BuyItem(UserReadContext user)
		{
			BlackMarketItemHelper.ItemType? itemType = this.ItemType;
			if ((itemType.GetValueOrDefault() != BlackMarketItemHelper.ItemType.VipActivators || itemType == null) && ((itemType = this.ItemType).GetValueOrDefault() != BlackMarketItemHelper.ItemType.ConstructionBlocks || itemType == null))
			{
				this.OpenBuyingConfirmationPopup(new Action(this.OnBuyItem));
				return;
			}
			this.OnBuyAndUseItemClick(user);
		}

		/// <summary>
		/// The callback runs only if the user confirms in the popup, which shows Item.Price as the
		/// cost.
		/// </summary>
		private void OpenBuyingConfirmationPopup(Action callBack)
		{
			if (this.Item == null)
			{
				return;
			}
			AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, new PurchaseConfirmationContext.State
			{
				Resources = this.Item.Price,
				OnOkClick = callBack
			});
		}

		private void BuyAndUseItem()
		{
			// The second argument is true here and false in OnBuyItem. That is the only difference
			// between the two purchase commands.
			new BuyBlackMarketItemCmd(this.Item.Id, true).IfCancelledOrError(delegate(IGameCmd cmd)
			{
				this.MarkAsDirtyIfNotResourceKit();
			}).IfStarting(delegate(IGameCmd buyCmd)
			{
				this.MarkAsDirtyIfNotResourceKit();
				if (this.OnBuyResKit != null)
				{
					this.OnBuyResKit();
				}
			}).Execute();
		}

		/// <summary>
		/// Resource kits are skipped; every other type is redrawn after its command starts, is
		/// cancelled or fails.
		/// </summary>
		protected void MarkAsDirtyIfNotResourceKit()
		{
			BlackMarketItemHelper.ItemType? itemType = this.ItemType;
			if (itemType.GetValueOrDefault() != BlackMarketItemHelper.ItemType.ResourceKit || itemType == null)
			{
				this.MarkAsDirty();
			}
		}

		private void OnBuyAndUseItemClick(UserReadContext user)
		{
			if (this.Item == null)
			{
				return;
			}
			// The limit row is the first ResourcesKitsLimits entry whose UpperUserLevel is at or
			// above the user's level. With rows for levels 10 and 20, a level-12 user gets the 20
			// row. Enumerable.First throws if no row matches.
			if (user.BlackMarket.BoughtResourceItemsCount == Enumerable.First<ResourcesKitLimit>(StaticData.Current.ResourcesKitsLimits, (ResourcesKitLimit l) => user.Experience.Level <= l.UpperUserLevel).MaxKitsBoughtPerDay)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-blackMarket-items-boughtResourceItemsLimitWasReached"), DialogResult.Ok, true, null, null, 0, null);
				return;
			}
			this.OpenBuyingConfirmationPopup(new Action(this.BuyAndUseItem));
		}

		public void OnBuyItem()
		{
			if (this.Item == null)
			{
				return;
			}
			new BuyBlackMarketItemCmd(this.Item.Id, false).IfCancelledOrError(delegate(IGameCmd cmd)
			{
				this.MarkAsDirtyIfNotResourceKit();
			}).IfStarting(delegate(IGameCmd cmd)
			{
				this.MarkAsDirtyIfNotResourceKit();
			}).Execute();
		}

		/// <summary>
		/// An item without resource data is activated at once. A resource kit first checks how much
		/// of it would go past the storage limit.
		/// </summary>
		public void OnUseItem()
		{
			if (this.Item == null)
			{
				return;
			}
			if (this.Item.ResourcesData == null)
			{
				this.UseItem();
				return;
			}
			ResourceTypeId resourcesType = this.Item.ResourcesData.Resources.ToResourcesType();
			bool hasLoss = false;
			string lossText = string.Empty;
			string storageName = string.Empty;
			// The read context is disposed when the using block ends, before any dialog opens.
			using (UserReadContext user = AppModel.ReadUser())
			{
				int excess;
				switch (resourcesType)
				{
				case ResourceTypeId.Money:
					// The excess is the kit amount plus the amount held minus the limit. For
					// example, a kit of 500 with 800 held and a limit of 1000 gives 300 lost,
					// which triggers the warning.
					excess = (int)(this.Item.ResourcesData.Resources.Money + user.Resources.Raw.Money - user.Resources.ResourcesLimit.Money);
					if (excess > 0)
					{
						hasLoss = true;
						storageName = StaticData.GetObjectType(109).Name;
						lossText = string.Format("{0} {1}", excess, Localizer.Instance.Localize("forms-blackMarket-resourceKit-meat"));
					}
					break;
				case ResourceTypeId.Titanite:
					excess = (int)(this.Item.ResourcesData.Resources.Titanite + user.Resources.Raw.Titanite - user.Resources.ResourcesLimit.Titanite);
					if (excess > 0)
					{
						hasLoss = true;
						storageName = StaticData.GetObjectType(108).Name;
						lossText = string.Format("{0} {1}", excess, Localizer.Instance.Localize("forms-blackMarket-resourceKit-steel"));
					}
					break;
				case ResourceTypeId.Uranium:
					excess = (int)(this.Item.ResourcesData.Resources.Uranium + user.Resources.Raw.Uranium - user.Resources.ResourcesLimit.Uranium);
					if (excess > 0)
					{
						hasLoss = true;
						storageName = StaticData.GetObjectType(108).Name;
						lossText = string.Format("{0} {1}", excess, Localizer.Instance.Localize("forms-blackMarket-resourceKit-gold"));
					}
					break;
				}
			}
			// The item is activated only if the user answers Yes. Answering No leaves it unused.
			if (hasLoss)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-blackMarket-resource-loss", new object[]
				{
					lossText,
					storageName
				}), DialogResult.Yes | DialogResult.No, true, delegate(DialogResult result)
				{
					if (result == DialogResult.Yes)
					{
						this.UseItem();
					}
				}, null, 0, null);
				return;
			}
			this.UseItem();
		}

		/// <summary>
		/// Derived contexts can override this to activate the item differently.
		/// </summary>
		protected virtual void UseItem()
		{
			new ActivateBlackMarketItemCmd(this.Item.Id).IfCancelledOrError(delegate(IGameCmd cmd)
			{
				this.MarkAsDirtyIfNotResourceKit();
			}).IfStarting(delegate(IGameCmd cmd)
			{
				this.MarkAsDirtyIfNotResourceKit();
			}).Execute();
		}

		public void OnBuyButtonClick()
		{
			if (this.Item == null)
			{
				return;
			}
			BlackMarketItemHelper.ItemType? itemType = this.ItemType;
			if (itemType.GetValueOrDefault() == BlackMarketItemHelper.ItemType.VipActivators && itemType != null)
			{
				// The finally block disposes the read context even on the early return.
				UserReadContext userReadContext = AppModel.ReadUser();
				try
				{
					if (userReadContext.Vip != null && userReadContext.Vip.ActiveState != null)
					{
						AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-blackMarket-buyVipActivator-message-activationInProgress"), DialogResult.Ok, true, null, null, 0, null);
						return;
					}
				}
				finally
				{
					if (userReadContext != null)
					{
						userReadContext.Dispose();
					}
				}
			}
			// Returns early when CheckAndOpen returns false for the item's price.
			if (!MiniBankHelper.CheckAndOpen(this.Item.Price))
			{
				return;
			}
			UserReadContext user = AppModel.ReadUser();
			try
			{
				this.BuyItem(user);
			}
			finally
			{
				if (user != null)
				{
					user.Dispose();
				}
			}
		}
	}
}
