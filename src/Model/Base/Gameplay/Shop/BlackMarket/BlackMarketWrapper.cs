/*
 * Mutates a user's black-market holdings: boxes of bought items keyed by type id, pack counters,
 * per-id purchase counters and the list of bought resource kits. Each box holds a count and the
 * expiry dates of those of its items that expire. Most mutators first call InitializeIfNeeded so
 * the stored containers exist, and most item changes end with ItemsChanged.Enqueue. Adding and
 * removing both return a UserBmiData (type id plus expiry). A caller can keep those records and
 * later restore exactly the same items through AddItem(UserBmiData). Expiry and activity are
 * judged against GameData.NormalizationTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Appliers;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using JetBrains.Annotations;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket
{
	public class BlackMarketWrapper : BlackMarketWrapperReadOnly
	{
		public BlackMarketWrapper(User user, UserWrapper wrapper) : base(user, wrapper)
		{
		}

		/// <summary>
		/// Only the first applier in Appliers whose IsApplicable accepts the item handles it, and
		/// that applier's undo state is returned; later appliers are not consulted. Returns null
		/// when no applier accepts the item.
		/// </summary>
		public ItemUndoState ActivateItem(BlackMarketItem item, int count = 1)
		{
			InitializeIfNeeded();

			foreach (ItemApplier applier in this.Appliers)
			{
				if (!applier.IsApplicable(item))
				{
					continue;
				}

				return applier.Apply(item, count);
			}

			return null;
		}

		/// <summary>
		/// Unlike ActivateItem, this calls Undo on every applier that accepts the recorded item,
		/// not only the first. A null state, which ActivateItem returns when no applier matched, is
		/// ignored.
		/// </summary>
		public void UndoActivate(ItemUndoState state, int count = 1)
		{
			if (state == null)
			{
				return;
			}

			InitializeIfNeeded();

			foreach (ItemApplier applier in this.Appliers)
			{
				if (!applier.IsApplicable(state.Item))
				{
					continue;
				}

				applier.Undo(state, count);
			}
		}

		public BoostTypeId GetBoostType(BlackMarketItem item)
		{
			int dummy;
			return GetBoostType(item, out dummy);
		}

		/// <summary>
		/// Picks the boosted resource by fixed priority (Titanite, then Uranium, then Money),
		/// taking the first with a positive amount, and reports that amount truncated to int as the
		/// percentage. Example: Titanite 0 and Uranium 25 gives ResourcesUranium with percentage
		/// 25. Throws ArgumentException when there is no ResourcesBoostData or no positive amount.
		/// </summary>
		public BoostTypeId GetBoostType(BlackMarketItem item, out int percentage)
		{
			if (item.ResourcesBoostData == null)
			{
				throw new ArgumentException();
			}
			Resources resources = item.ResourcesBoostData.Resources;

			BoostTypeId resultResourceType;

			if (resources.Titanite > 0)
			{
				resultResourceType = BoostTypeId.ResourcesTitanite;
				percentage = (int) resources.Titanite;
			}
			else if (resources.Uranium > 0)
			{
				resultResourceType = BoostTypeId.ResourcesUranium;
				percentage = (int) resources.Uranium;
			}
			else if (resources.Money > 0)
			{
				resultResourceType = BoostTypeId.ResourcesMoney;
				percentage = (int) resources.Money;
			}
			else
			{
				throw new ArgumentException();
			}

			return resultResourceType;
		}

		/// <summary>
		/// The purchase counters read 0 without creating storage when BlackMarketData is absent;
		/// only setting a counter creates it.
		/// </summary>
		public int StrategyTroopsPurchasesCount
		{
			get { return GameData.BlackMarketData != null ? GameData.BlackMarketData.StrategyTroopsPurchasesCount : 0; }
			set
			{
				InitializeIfNeeded();
				GameData.BlackMarketData.StrategyTroopsPurchasesCount = value;
			}
		}

		public int TroopsPurchasesCount
		{
			get { return GameData.BlackMarketData != null ? GameData.BlackMarketData.TroopsPurchasesCount : 0; }
			set
			{
				InitializeIfNeeded();
				GameData.BlackMarketData.TroopsPurchasesCount = value;
			}
		}

		public int DrawingsPurchasesCount
		{
			get { return GameData.BlackMarketData != null ? GameData.BlackMarketData.DrawingsPurchasesCount : 0; }
			set
			{
				InitializeIfNeeded();
				GameData.BlackMarketData.DrawingsPurchasesCount = value;
			}
		}

		/// <summary>
		/// Adds items one at a time, so each gets its own expiry from the same NormalizationTime; a
		/// count of zero or less adds nothing.
		/// </summary>
		public void AddItems(int typeId, int count)
		{
			for (int i = 0; i < count; i++)
			{
				AddItem(typeId);
			}
		}

		/// <summary>
		/// Resolves the static item type first and throws ArgumentException for an unknown id.
		/// </summary>
		public UserBmiData AddItem(int typeId)
		{
			BlackMarketItem type = StaticData.Current.BlackMarketData.GetType(typeId);
			if (type == null)
			{
				throw new ArgumentException("Item not found");
			}

			return AddItem(type);
		}

		/// <summary>
		/// An item with a LifeTime expires at NormalizationTime plus that span; an item without one
		/// is stored with no expiry date. The returned record holds that exact expiry so the same
		/// item can be removed or restored later.
		/// </summary>
		public UserBmiData AddItem(BlackMarketItem item)
		{
			InitializeIfNeeded();

			DateTime? expiryDate = null;
			if (item.LifeTime != null)
			{
				expiryDate =  GameData.NormalizationTime.Add(item.LifeTime.Value);
			}

			this.AddBoxImpl(item.Id, expiryDate);

			this.ItemsChanged.Enqueue();

			return new UserBmiData(item.Id, expiryDate);
		}

		/// <summary>
		/// Restores a recorded item with its original expiry instead of computing a new one.
		/// Pack-type items are not stored as boxes; they raise their pack type's counter by the
		/// pack's ItemCount, and the counter dictionary is created on first use.
		/// </summary>
		public void AddItem(UserBmiData bmi)
		{
			InitializeIfNeeded();

			BlackMarketItem type = StaticData.Current.BlackMarketData.GetType(bmi.TypeId);

			if (type.PackData == null)
			{
				this.AddBoxImpl(bmi.TypeId, bmi.ExpiryDate);
			}
			else
			{
				UserBlackMarketData blackMarketData = GameData.BlackMarketData;

				int typePack = (int) type.PackData.Type;
				int itemCount = type.PackData.ItemCount;

				if (blackMarketData.CountByBlackMarketPackType == null)
				{
					blackMarketData.CountByBlackMarketPackType = new Dictionary<int, int>();
				}

				if (blackMarketData.CountByBlackMarketPackType.ContainsKey(typePack))
				{
					blackMarketData.CountByBlackMarketPackType[typePack] += itemCount;
				}
				else
				{
					blackMarketData.CountByBlackMarketPackType.Add(typePack, itemCount);
				}
			}

			this.ItemsChanged.Enqueue();
		}

		/// <summary>
		/// Count covers every item in the box, while ExpiryDates lists only items that expire, so
		/// Count can exceed the number of dates. The box is created with the first item of its
		/// type.
		/// </summary>
		private void AddBoxImpl(int typeId, DateTime? expiryDate = null)
		{
			InitializeIfNeeded();

			if (!this.BoughtItems.ContainsKey(typeId))
			{
				this.BoughtItems.Add(typeId, new BmiBox());
			}

			BmiBox bmiBox = BoughtItems[typeId];

			if (expiryDate != null)
			{
				if (bmiBox.ExpiryDates == null)
				{
					bmiBox.ExpiryDates = new List<DateTime>();
				}
				bmiBox.ExpiryDates.Add(expiryDate.Value);
			}
			bmiBox.Count++;
		}

		/// <summary>
		/// Each iteration removes one active item and throws when none remains, so a count above
		/// the active total fails partway, after some items are already removed.
		/// </summary>
		public void RemoveItems(int typeId, int count)
		{
			for (int i = 0; i < count; i++)
			{
				this.RemoveActiveItem(typeId);
			}
		}

		/// <summary>
		/// Throws ArgumentException when the type has no box or no item active at
		/// NormalizationTime. Removal takes the earliest active expiry date if there is one,
		/// otherwise an undated item. A box whose Count reaches zero is deleted.
		/// </summary>
		public UserBmiData RemoveActiveItem(int typeId)
		{
			InitializeIfNeeded();

			BmiBox bmiBox;
			if (!this.BoughtItems.TryGetValue(typeId, out bmiBox) || bmiBox.GetAciveCount(GameData.NormalizationTime) <= 0)
			{
				throw new ArgumentException("Not found");
			}

			UserBmiData result = new UserBmiData(typeId, RemoveActiveItemImpl(bmiBox));

			if (bmiBox.Count <= 0)
			{
				this.BoughtItems.Remove(typeId);
			}

			this.ItemsChanged.Enqueue();
			return result;
		}

		/// <summary>
		/// Removes the exact item described by data, but only while it is still active; an unknown
		/// type id is ignored.
		/// </summary>
		public void RemoveActiveItem(UserBmiData data)
		{
			RemoveItemBase(data, (d, t) => RemoveActiveItemImpl(d, t));
		}

		/// <summary>
		/// Removes the exact item described by data, whether or not it has expired.
		/// </summary>
		public void RemoveItem(UserBmiData data)
		{
			RemoveItemBase(data, (d, t) => RemoveItemImpl(d, t));
		}

		/// <summary>
		/// An unknown type id returns without raising ItemsChanged. Once a box exists, ItemsChanged
		/// is raised even if removeImpl removed nothing.
		/// </summary>
		private void RemoveItemBase(UserBmiData data, Action<BmiBox, DateTime?> removeImpl)
		{
			InitializeIfNeeded();

			BmiBox bmiBox;
			if (!this.BoughtItems.TryGetValue(data.TypeId, out bmiBox))
			{
				return;
			}

			removeImpl(bmiBox, data.ExpiryDate);

			if (bmiBox.Count <= 0)
			{
				this.BoughtItems.Remove(data.TypeId);
			}

			this.ItemsChanged.Enqueue();
		}

		/// <summary>
		/// Returns null and leaves the box unchanged when nothing is active; otherwise the
		/// candidates are limited to active expiry dates.
		/// </summary>
		private DateTime? RemoveActiveItemImpl(BmiBox box, DateTime? expiryDate = null)
		{
			if (box.GetAciveCount(GameData.NormalizationTime) <= 0)
			{
				return null;
			}
			return RemoveItemImplBase(box, expiryDate, b => b.GetActiveExpiryDates(GameData.NormalizationTime));
		}

		private DateTime? RemoveItemImpl(BmiBox box, DateTime? expiryDate)
		{
			return RemoveItemImplBase(box, expiryDate, b => b.ExpiryDates);
		}

		/// <summary>
		/// With a requested date, the item is removed only if that date is among the candidates;
		/// otherwise the box is untouched and null is returned. Without a requested date, the
		/// earliest candidate is taken, so dated items go before undated ones. Example: candidates
		/// T2 and T1, with T1 earlier, removes T1 and returns it. With no candidates, only Count
		/// drops and null is returned.
		/// </summary>
		private DateTime? RemoveItemImplBase(BmiBox box, DateTime? expiryDate, Func<BmiBox, List<DateTime>> getExpireDates)
		{
			DateTime? effectiveExpiryDate = null;
			List<DateTime> expireDates = getExpireDates(box);

			if (expiryDate != null)
			{
				if (expireDates == null || expireDates.Count == 0 || !expireDates.Contains(expiryDate.Value))
				{
					return null;
				}

				effectiveExpiryDate = expiryDate.Value;
			}
			else if (expireDates != null && expireDates.Count > 0)
			{
				effectiveExpiryDate = expireDates.Min();
			}

			if (effectiveExpiryDate != null)
			{
				box.ExpiryDates.Remove(effectiveExpiryDate.Value);
			}

			box.Count--;

			return effectiveExpiryDate;
		}

		/// <summary>
		/// For each box, collects the expiry dates at or before NormalizationTime and returns one
		/// UserBmiData per expired item. This method deletes no boxes from BoughtItems and does not
		/// raise ItemsChanged.
		/// </summary>
		public List<UserBmiData> RemoveAllExpiredItems()
		{
			InitializeIfNeeded();

			List<UserBmiData> removedItems = new List<UserBmiData>();

			foreach (KeyValuePair<int, BmiBox> boughtItem in this.BoughtItems)
			{
				int typeId = boughtItem.Key;
				BmiBox box = boughtItem.Value;

				List<DateTime> removedExpiryDates = RemoveExpiredItemsImpl(box);
				if (removedExpiryDates == null || removedExpiryDates.Count == 0)
				{
					continue;
				}

				removedItems.AddRange(removedExpiryDates.Select(exp => new UserBmiData(typeId, exp)));
			}

			return removedItems;
		}

		/// <summary>
		/// Returns null rather than an empty list when the box has no dates or none has expired.
		/// </summary>
		private List<DateTime> RemoveExpiredItemsImpl(BmiBox box)
		{
			if (box.ExpiryDates == null || box.ExpiryDates.Count == 0)
			{
				return null;
			}

			var result = box.ExpiryDates.Where(exp => exp <= GameData.NormalizationTime).ToList();
			if (result.Count == 0)
			{
				return null;
			}

			result.ForEach(exp => RemoveItemImpl(box, exp));
			box.Count -= result.Count;

			return result;
		}

		/// <summary>
		/// Adds each pack's item count to its counter; a null dictionary changes nothing.
		/// </summary>
		public void AddPackItems([CanBeNull] Dictionary<int, int> packsItems)
		{
			if (packsItems == null)
			{
				return;
			}

			InitializeIfNeeded();

			UserBlackMarketData blackMarketData = GameData.BlackMarketData;

			foreach (KeyValuePair<int, int> packsItem in packsItems)
			{
				int pack = packsItem.Key;
				int itemCount = packsItem.Value;

				if (blackMarketData.CountByBlackMarketPackType.ContainsKey(pack))
				{
					blackMarketData.CountByBlackMarketPackType[pack] += itemCount;
				}
				else
				{
					blackMarketData.CountByBlackMarketPackType.Add(pack, itemCount);
				}
			}
		}

		/// <summary>
		/// A null request counts as success. Counters are only reduced after HasPackItems accepts
		/// the whole request, so a failed check changes nothing.
		/// </summary>
		public bool TryRemovePackItems([CanBeNull] Dictionary<int, int> packsItems)
		{
			if (packsItems == null)
			{
				return true;
			}

			UserBlackMarketData blackMarketData = GameData.BlackMarketData;
			if (blackMarketData == null)
			{
				return false;
			}

			if (!HasPackItems(packsItems))
			{
				return false;
			}

			foreach (var item in packsItems)
			{
				int pack = item.Key;
				int itemCount = item.Value;
				blackMarketData.CountByBlackMarketPackType[pack] -= itemCount;
			}

			return true;
		}

		/// <summary>
		/// Only items with ResourcesData count as resource kits. Each purchase appends the id once,
		/// giving one entry per kit bought, and ResourcePacksLimitChanged is raised.
		/// </summary>
		public void IncrementResourcePacksIfNeed(BlackMarketItem item)
		{
			if (item.ResourcesData == null)
			{
				return;
			}

			if (this.CommonData.BoughtResourceKitIds == null)
			{
				this.CommonData.BoughtResourceKitIds = new List<int>();
			}
			this.CommonData.BoughtResourceKitIds.Add(item.Id);

			this.ResourcePacksLimitChanged.Enqueue();
		}

		/// <summary>
		/// List.Remove drops only the first matching id, undoing a single purchase.
		/// </summary>
		public void DecrementResourcePacksIfNeed(BlackMarketItem item)
		{
			if (item.ResourcesData == null)
			{
				return;
			}

			if (this.CommonData.BoughtResourceKitIds == null)
			{
				this.CommonData.BoughtResourceKitIds = new List<int>();
			}

			this.CommonData.BoughtResourceKitIds.Remove(item.Id);

			this.ResourcePacksLimitChanged.Enqueue();
		}

		/// <summary>
		/// Adds count to the per-id counter, creating the dictionary or the entry when missing.
		/// </summary>
		public void IncrementPurchaseCount(int id, int count)
		{
			Dictionary<int, int> ids = GameData.BlackMarketData.PurchaseCountById;
			if (ids == null)
			{
				GameData.BlackMarketData.PurchaseCountById = ids = new Dictionary<int, int>();
			}

			if (ids.ContainsKey(id))
			{
				ids[id] += count;
			}
			else
			{
				ids.Add(id, count);
			}
		}

		/// <summary>
		/// Clamps so the counter never drops below zero: bought 2 and count 5 subtracts 2 and
		/// leaves 0, and the entry stays. An id with no entry is ignored.
		/// </summary>
		public void DecrementPurchaseCount(int id, int count)
		{
			int bought;
			Dictionary<int, int> ids = GameData.BlackMarketData.PurchaseCountById;

			if (ids == null || !ids.TryGetValue(id, out bought))
			{
				return;
			}

			int realCount = Math.Min(bought, count);
			ids[id] -= realCount;
		}

		/// <summary>
		/// Idempotent: creates the black-market data and its item dictionary only when missing, so
		/// existing data is kept.
		/// </summary>
		private void InitializeIfNeeded()
		{
			if (GameData.BlackMarketData == null)
			{
				GameData.BlackMarketData = new UserBlackMarketData();
			}
			if (GameData.BlackMarketData.BoxesItems == null)
			{
				GameData.BlackMarketData.BoxesItems = new Dictionary<int, BmiBox>();
			}
		}
	}
}
