/*
 * Shared base for one black-market entry. Set copies a Parameters bundle into protected fields,
 * asks the user's shop for the price, pushes it into ItemPrice and marks the entry dirty;
 * subclasses fill in the rest in their own Refresh. OnBuy, OnBuyAndUse and OnUse forward to
 * virtual hooks that are empty here. When a static discount is found, the original price is shown
 * alongside, and a normalized-time subscription hides the badge once the discount expires.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.Model.Common.Misc;
using MiniBankHelper = Assets.ViewModel.Base.Common.Misc.MiniBankHelper;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
	public class BlackMarketItemBaseContext : RefreshableContext, ISettableContext<BlackMarketItemBaseContext.Parameters>
	{
		/// <summary>
		/// Input for Set; the constructor only requires Count, and the other fields keep their
		/// defaults unless assigned.
		/// </summary>
		public class Parameters
		{
			public Parameters(int count)
			{
				Count = count;
			}

			public int Count;
			public bool IsOwnItem;
			public bool IsExpirable;
			public int? ExpiredItemCount;
			public bool IsLastInList;
			public BlackMarketItem Item;
			public DateTime? ExpireTime;
			public Action StateChangedCallback;
			public SceneObjectType Type;
			int? _id;

			public int ItemId
			{
				get
				{
					// Computed on first read: the item's Id, or -1 when no item is set. An
					// explicit assignment replaces the cached value.
					if (_id == null)
						_id = Item != null ? Item.Id : -1;
					return _id.Value;
				}
				set { _id = value; }
			}
		}

		protected BlackMarketItem BaseItem;
		protected Resources BaseItemPrice;

		protected int Count;
		protected BlackMarketItemHelper.ItemType? ItemKindId;
		protected bool HasInStock;
		protected DateTime? ExpireTime;
		protected int? ExpiredQuantity;
		protected Action OnStateChanged;
		protected Resources OriginalPrice;
		protected int ItemId;

		public readonly BoolProperty IsOwnItem = new BoolProperty();
		public readonly BoolProperty IsExpirable = new BoolProperty();
		public readonly BoolProperty StorageVisibility = new BoolProperty();
		public readonly BoolProperty IsLastInList = new BoolProperty();
		public readonly BoolProperty StorageUseButtonVisibility = new BoolProperty(true);

		public readonly StringProperty Name = new StringProperty();

		public readonly BlackMarketItemPriceContext ItemPrice = new BlackMarketItemPriceContext();

		public readonly IntProperty Amount = new IntProperty();

		public virtual void Set(Parameters value)
		{
			OnStateChanged = value.StateChangedCallback;

			ExpiredQuantity = value.ExpiredItemCount;
			ExpireTime = value.ExpireTime;
			Count = value.Count;
			BaseItem = value.Item;
			ItemKindId = BlackMarketItemHelper.GetItemType(value.Item);
			IsOwnItem.Set(value.IsOwnItem);
			IsExpirable.Set(value.IsExpirable);
			ItemId = value.ItemId;

			// The user context is held only while the price is looked up.
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				BaseItemPrice = user.Shop.GetBlackMarketItemPrice(BaseItem);
			}


			ItemPrice.Set(BaseItemPrice, IsOwnItem);

			IsLastInList.Set(value.IsLastInList);

			MarkAsDirty();
		}

		protected void SetAmount(int amount)
		{
			// Stock counts as present only for a positive amount. Zero or a negative amount hides
			// the storage block, while Amount still shows the raw number.
			HasInStock = amount > 0;
			StorageVisibility.Set(HasInStock);
			Amount.Set(amount);
		}

		protected void CheckDiscountAndGetActualPrice(UserReadContext user, StaticDiscountTypeId type, Resources price = null, int? troopId = null)
		{
			var discount = user.GlobalEvents.StaticDiscounts.Get(type);
			// Owned items never show a discount badge, even while a discount is active.
			ItemPrice.HasDiscount.Set(discount != null && !IsOwnItem);

			if (discount == null)
				return;

			var actualPrice = new Resources();

			// Troop path: the passed price is the discounted one. The original comes from the
			// static troop entry or, if there is none, is rebuilt from the discount percentage.
			// Example: 80 gold at a 20 discount gives 80 * 100 / 80 = 100 gold original.
			if (troopId != null && price != null)
			{
				actualPrice = price;
				var item = StaticData.Current.BlackMarketData.TroopTypes.FirstOrDefault(t => (int)t.TroopsTypeId == (int)troopId);
				OriginalPrice = (item != null ? item.Price : Resources.FromGoldMoney(Math.Round(price.GoldMoney * 100 / (100 - discount.Value), MidpointRounding.ToEven)));
			}
			else if (BaseItem.OriginalPrice != null)
			{
				// Other items compare the original price stored on the item with the shop price.
				OriginalPrice = BaseItem.OriginalPrice;
				actualPrice = BaseItemPrice;
			}
			else
			{
				// Without a troop id or an original price there is nothing to compare against, so
				// the badge is cleared.
				ItemPrice.HasDiscount.Set(false);
				return;
			}

			ItemPrice.Set(actualPrice, IsOwnItem, OriginalPrice);

			// ItemPrice.Set leaves HasDiscount unchanged, so owned items stop here and start no
			// expiry watch.
			if (!ItemPrice.HasDiscount)
				return;

			_discountExpirationTime = discount.ExpirationTime;
			Subscriber.EnableOnNormalized(user);
		}

		DateTime? _discountExpirationTime;
		protected override void RefreshOnNormalized(UserReadContext user)
		{
			if (_discountExpirationTime == null)
			{
				Subscriber.DisableOnNormalized();
				return;
			}

			var leftDiscountTime = _discountExpirationTime != null ? _discountExpirationTime - user.Normalization.Time: default(TimeSpan?);

			// Once the remaining time reaches zero or below, the subscription is dropped and the
			// badge hidden; OldPrice keeps its last value.
			if (leftDiscountTime != null && leftDiscountTime.Value.TotalSeconds <= 0)
			{
				Subscriber.DisableOnNormalized();
				_discountExpirationTime = null;
				ItemPrice.HasDiscount.Set(false);
			}
		}

		protected void MarkAsDirtyIfNotResourceKit()
		{
			if (ItemKindId != BlackMarketItemHelper.ItemType.ResourceKit)
				MarkAsDirty();
		}

		protected virtual void BuyItem()
		{
		}

		protected virtual void BuyAndUseItem()
		{
		}

		protected virtual void UseItem()
		{
		}

		protected void OpenBuyingConfirmationPopup(Action callBack, Action<bool> callBackWithValue = null)
		{
			// With no item set there is nothing to price, so no popup opens and the callback never
			// runs.
			if (BaseItem == null)
				return;
				
			// When the price includes black crystals, the confirmation uses the displayed, already
			// rounded ItemPrice.Price as a positive black-crystal amount. Other prices go through
			// as the shop returned them.
			var price = !(BaseItemPrice.BlackCrystals > 0) ? BaseItemPrice : Resources.FromType(ResourceTypeId.BlackCrystals, Math.Abs(ItemPrice.Price));

			MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
				{
					Price = price,
					BuyingItem = BaseItem,
					OnOkCallback = callBack,
					OnCallbackWithBool = callBackWithValue
				});
		}

		public void OnBuy()
		{
			BuyItem();
		}

		public void OnBuyAndUse()
		{
			BuyAndUseItem();
		}

		public void OnUse()
		{
			UseItem();
		}
	}
}
