/*
 * Builds the view model for the black market item tabs. Each refresh rebuilds the resource kit,
 * acceleration, construction, construction block, VIP item, VIP activator and VIP point lists from
 * the static black market data and the user's item counts. Subscribe turns on item-change updates.
 * When the user has already bought the daily resource kit limit for their level tier, it also
 * turns on per-tick normalized updates that count down to the next UTC day, and
 * RefreshOnNormalized turns these off once the countdown ends. The VIP level read in Refresh is
 * kept in a static field that the static activator builder reads, so activators built before any
 * Refresh use level zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.ViewModel.Common.Contextes;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model;

namespace Assets.ViewModel.Forms.BlackMarket
{
	public class BlackMarketItemsContext : RefreshableContext
	{
		public readonly Collection<BlackMarketItemContext> ResourceAccelerationCollection = new Collection<BlackMarketItemContext>();
		public readonly Collection<BlackMarketItemContext> UraniumKitCollection = new Collection<BlackMarketItemContext>();
		public readonly Collection<BlackMarketItemContext> TitaniteKitCollection = new Collection<BlackMarketItemContext>();
		public readonly Collection<BlackMarketItemContext> MoneyKitCollection = new Collection<BlackMarketItemContext>();
		public readonly Collection<BlackMarketItemContext> ConstructionItemsCollection = new Collection<BlackMarketItemContext>();
		public readonly Collection<BlackMarketItemContext> VipItems = new Collection<BlackMarketItemContext>();
		public readonly Collection<BlackMarketItemContext> VipActivators = new Collection<BlackMarketItemContext>();
		public readonly Collection<BlackMarketItemContext> ConstructionBlocks = new Collection<BlackMarketItemContext>();
		public readonly Collection<BlackMarketItemContext> VipPoints = new Collection<BlackMarketItemContext>();

		public readonly BoolProperty VipPointsEnabled = new BoolProperty();
		public readonly BoolProperty VipActivatorsEnabled = new BoolProperty();
		public readonly BlackMarketSectorSkinsContext Skins = new BlackMarketSectorSkinsContext();
		public readonly StringProperty AvailableResourceKitsAmount = new StringProperty();
		/// <summary>
		/// The accelerations section starts expanded, and the other three resource sections start
		/// collapsed.
		/// </summary>
		public readonly BoolProperty ShowAcc = new BoolProperty(true);
		public readonly BoolProperty ShowUranium = new BoolProperty();
		public readonly BoolProperty ShowTitanite = new BoolProperty();
		public readonly BoolProperty ShowMoney = new BoolProperty();
		public readonly BoolProperty ShowConstructionBlocks = new BoolProperty();
		public readonly StringProperty ResourceTabName = new StringProperty();
		public readonly StringProperty ConstructionName = new StringProperty();
		public readonly ResourceContext Price = new ResourceContext(true);
		public readonly IntProperty TabIndex = new IntProperty();

		/// <summary>
		/// Supplied through Set; Initialize replaces a missing one with a default State, whose
		/// TabToOpen is the first Tab value.
		/// </summary>
		private State _currentState;
		/// <summary>
		/// Static, so it is shared by every instance. Refresh writes it only when the user's VIP
		/// data is present, and GetVipActivators reads it.
		/// </summary>
		private static int _myVipLevel;

		public BlackMarketItemsContext()
		{
		}

		protected override void Initialize(Model.Gameplay.UserReadContext user)
		{
			// Must run before Subscribe, which reads _currentState.TabToOpen without a null check.
			CheckEmptyState();
			ResourceTabName.SetLocalizedValue("forms-blackMarket-items-resourceTabName");
			ConstructionName.SetLocalizedValue("forms-blackMarket-items-constructionTabName");
		}

		protected override void Subscribe(Model.Gameplay.UserReadContext user)
		{
			Subscriber.Enable(user.BlackMarket.ItemsChanged);
			// First picks the first limit tier whose UpperUserLevel is at or above the user's
			// level, and throws if no tier covers it. Only an exact match with the daily maximum
			// starts the per-tick countdown.
			if (user.BlackMarket.BoughtResourceItemsCount == StaticData.Current.ResourcesKitsLimits.First(l =>
					user.Experience.Level <= l.UpperUserLevel).MaxKitsBoughtPerDay)
			{
				Subscriber.EnableOnNormalized();
			}

			// The Tab value maps to its declared position: Resource gives 0, Contruction gives 1
			// and Items gives 2.
			var tabIndex = (int) _currentState.TabToOpen;
			if (tabIndex != TabIndex)
			{
				TabIndex.Set(tabIndex);
			}
		}

		protected override void Refresh(Model.Gameplay.UserReadContext user)
		{
			UraniumKitCollection.Set(CreateResKitCollection(user, ResourceTypeId.Uranium));
			TitaniteKitCollection.Set(CreateResKitCollection(user, ResourceTypeId.Titanite));
			MoneyKitCollection.Set(CreateResKitCollection(user, ResourceTypeId.Money));
			ResourceAccelerationCollection.Set(GetResourceAccelerationItems(user));
			ConstructionItemsCollection.Set(GetConstructionItems());
			ConstructionBlocks.Set(GetConstructionBlocksItems());
			VipItems.Set(GetVipItems());

			// Without VIP data, all VIP lists and both VIP flags keep whatever an earlier refresh
			// left in them.
			if (user.Vip.HasData)
			{
				_myVipLevel = user.Vip.VipLevel;
				// At level 0 the activator list is not rebuilt, and VipActivatorsEnabled below
				// hides it instead.
				if (_myVipLevel > 0)
				{
					VipActivators.Set(GetVipActivators(user));
				}
				// Points are offered only below the highest level index. For example, with
				// VipLevels.Count of 5 the top index is 4: level 3 gets points, and level 4 gets
				// an empty list.
				if (StaticData.Current.VipData != null && _myVipLevel < StaticData.Current.VipData.VipLevels.Count - 1)
				{
					VipPoints.Set(GetVipPoints(user));
				}
				else
				{
					VipPoints.Set(Enumerable.Empty<BlackMarketItemContext>());
				}
				VipActivatorsEnabled.Set(_myVipLevel > 0);
				// VipPoints is emptied when the branch above is skipped, so this is false at the
				// top level.
				VipPointsEnabled.Set((StaticData.Current.VipData != null) && (VipPoints.Count > 0));
			}

			// The construction blocks section is shown only when the user's sector contains a
			// building with this type id.
			ShowConstructionBlocks.Set(user.Sector.Buildings.Any(b => b.TypeId == 850));
			ResourcesKitLimit curLimit = StaticData.Current.ResourcesKitsLimits.First(l =>
					user.Experience.Level <= l.UpperUserLevel);
			// At the limit, the label shows the countdown; otherwise it shows how many kits are
			// still available today.
			if (user.BlackMarket.BoughtResourceItemsCount == curLimit.MaxKitsBoughtPerDay)
			{
				ShowLeftTimeToUnlockBuing(user);
			}
			else
			{
				ShowResKitBuyingLimit(user);
			}
		}

		protected override void RefreshOnNormalized(Model.Gameplay.UserReadContext user)
		{
			// When the countdown reaches or passes zero, per-tick updates stop and the remaining
			// count is shown again.
			if (GetLeftTimeToUnlockBuying(user) <= TimeSpan.Zero)
			{
				Subscriber.DisableOnNormalized();
				ShowResKitBuyingLimit(user);
				return;
			}
			ShowLeftTimeToUnlockBuing(user);
		}

		/// <summary>
		/// Returns this so the call can be chained. The state given here decides which tab
		/// Subscribe selects.
		/// </summary>
		public BlackMarketItemsContext Set(State state)
		{
			_currentState = state;
			return this;
		}

		private IEnumerable<BlackMarketItemContext> CreateResKitCollection(Model.Gameplay.UserReadContext user, ResourceTypeId resTypeId)
		{
			List<BlackMarketItem> items = StaticData.Current.BlackMarketData.Items;
			var resKitContexts = new List<BlackMarketItemContext>();
			// Only kits that have a non-empty price and whose resources resolve to the requested
			// type are listed.
			List<BlackMarketItem> availableItems = items.Where(item =>
					item.ResourcesData != null && item.Price != null && !item.Price.IsEmpty() &&
					BlackMarketItemHelper.GetResourceTypeId(item.ResourcesData.Resources) == resTypeId).ToList();

			// Sorts ascending by uranium, then titanite, then money. For example, kits with
			// uranium 100 and 50 end up as 50 then 100, whatever their other amounts.
			availableItems.Sort((item, marketItem) =>
				{
					Resources res = item.ResourcesData.Resources;
					Resources marketRes = marketItem.ResourcesData.Resources;
					int value = res.Uranium.CompareTo(marketRes.Uranium);
					if (value != 0)
					{
						return value;
					}
					value = res.Titanite.CompareTo(marketRes.Titanite);
					if (value != 0)
					{
						return value;
					}
					return res.Money.CompareTo(marketRes.Money);
				});

			// Indexes are assigned after sorting, so index 0 is always the smallest kit of its
			// type.
			foreach (var kv in availableItems.Select((x, i) => new { Value = x, Index = i })) {
				BlackMarketItemContext context = ContextUtils.Make<BlackMarketItemContext, BlackMarketItemContext.Params>(new BlackMarketItemContext.Params()
				{
					Index = kv.Index,
					Item = kv.Value
				});
				// Each buy updates the remaining-kits label, or starts the countdown once the
				// limit is hit.
				context.OnBuyResKit += SetAvailableForBuyingResKit;
				resKitContexts.Add(context);
			}

			return resKitContexts;
		}

		private static IEnumerable<BlackMarketItemContext> GetResourceTypeAccelerationItems(Model.Gameplay.UserReadContext user, ResourceTypeId resTypeId)
		{
			List<BlackMarketItem> items = StaticData.Current.BlackMarketData.Items;
			// A boost item is listed if it has a price, or if it has no price but the user owns at
			// least one. The query is deferred, so it reads static data and user counts when it is
			// enumerated.
			return items.Where(item =>
						item.ResourcesBoostData != null &&
						(item.Price != null ||
						             item.Price == null && user.BlackMarket.GetItemsCount(item.Id) != 0) &&
						BlackMarketItemHelper.GetResourceTypeId(item.ResourcesBoostData.Resources) == resTypeId)
			             	.Select((item, index) => ContextUtils.Make<BlackMarketItemContext, BlackMarketItemContext.Params>(new BlackMarketItemContext.Params()
				             				{
				             					Index = index, 
				             					Item = item
				             				}));
		}

		public static IEnumerable<BlackMarketItemContext> GetResourceAccelerationItems(Model.Gameplay.UserReadContext user)
		{
			// Groups come in the order money, titanite, uranium. Each group numbers its items from
			// 0 on its own.
			return GetResourceTypeAccelerationItems(user, ResourceTypeId.Money)
			       	.Concat(GetResourceTypeAccelerationItems(user, ResourceTypeId.Titanite))
			       	.Concat(GetResourceTypeAccelerationItems(user, ResourceTypeId.Uranium));
		}

		public static IEnumerable<BlackMarketItemContext> GetConstructionItems()
		{
			// Sorted by gold price before indexing, so Price must be set on every item that has
			// BoostData.
			return StaticData.Current.BlackMarketData.Items.
			       	Where(item => item.BoostData != null).OrderBy(item => item.Price.GoldMoney).
			       	Select((item, index) => ContextUtils.Make<BlackMarketItemContext, BlackMarketItemContext.Params>(new BlackMarketItemContext.Params()
					       		{
					       			Index = index, 
					       			Item = item
					       		}));
		}

		public static IEnumerable<BlackMarketItemContext> GetConstructionBlocksItems(bool isBought = false)
		{
			// Keeps the static data order. isBought is passed unchanged into every context.
			return StaticData.Current.BlackMarketData.Items.Where(i => i.ConstructionPointsData != null).Select((item, index) =>
			       	ContextUtils.Make<BlackMarketItemContext, BlackMarketItemContext.Params>(new BlackMarketItemContext.Params()
				       		{
				       			Index = index, 
				       			Item = item, 
				       			IsBoughtItem = isBought
				       		}));
		}

		public static IEnumerable<BlackMarketItemContext> GetVipItems()
		{
			// Builds the two fixed VIP items by type id with a plain constructor and Set. No Index
			// is given, unlike the lists built through ContextUtils.Make.
			return new[] {900, 901}.Select(i =>
				{
					var context = new BlackMarketItemContext();
					context.Set(new BlackMarketItemContext.Params
					{
						Item = StaticData.Current.BlackMarketData.GetType(i)
					});
					return context;
				});
		}

		public static IEnumerable<BlackMarketItemContext> GetVipActivators(Model.Gameplay.UserReadContext user, bool ownItems = false)
		{
			var activators = new List<BlackMarketVipActivatorContext>();
			var allAdds = new List<BlackMarketItem>();
			foreach (BlackMarketItem item in StaticData.Current.BlackMarketData.Items.Where(item => item.VipActivatorData != null))
			{
				// Set to true when either level bound is missing or _myVipLevel lies outside
				// MinLevel..MaxLevel. For example, at level 3 an item with bounds 1 to 5 gives
				// false, and an item with bounds 6 to 9 gives true.
				bool price = !(item.VipActivatorData.MinLevel != null && item.VipActivatorData.MinLevel <= _myVipLevel &&
				               item.VipActivatorData.MaxLevel != null && _myVipLevel <= item.VipActivatorData.MaxLevel);
				int count = user.BlackMarket.GetItemsCount(item.Id);
				// Items that are out of range or free get no entry of their own here. Owned ones
				// are held back for the merge pass below, and unowned ones are dropped.
				if (price || item.Price == null)
				{
					if (count > 0)
					{
						allAdds.Add(item);
					}
					continue;
				}

				// When ownItems is true, only in-range priced activators the user owns are kept.
				if (ownItems && count == 0)
				{
					continue;
				}

				var c = new BlackMarketVipActivatorContext();
				c.Set(new BlackMarketItemContext.Params
				{
					Item = item
				});
				activators.Add(c);
			}

			foreach (BlackMarketItem item in allAdds)
			{
				// Any stops at the first context whose AddIfTheSame returns true, so at most one
				// context accepts the item. Contexts created earlier in this loop count as
				// candidates too.
				bool added = activators.Any(t => t.AddIfTheSame(user, item));

				if (!added)
				{
					var c = new BlackMarketVipActivatorContext();
					c.Set(new BlackMarketItemContext.Params
					{
						Item = item
					});
					activators.Add(c);
				}
			}

			// Ordered by Duration and materialized, so later changes to user data do not alter the
			// returned list.
			return activators.OrderBy(context => context.Duration).ToArray();
		}

		public static IEnumerable<BlackMarketItemContext> GetVipPoints(Model.Gameplay.UserReadContext user)
		{
			// Ordered by ascending points. An item is dropped when the user owns none and it has
			// no price.
			return StaticData.Current.BlackMarketData.Items.Where(item => item.VipPointsData != null).OrderBy(item => item.VipPointsData.Points).Select(item =>
				{
					if (user.BlackMarket.GetItemsCount(item.Id) <= 0 && item.Price == null)
					{
						return null;
					}
					var context = new BlackMarketItemContext();
					context.Set(new BlackMarketItemContext.Params
						{
							Item = item
						});
					return context;
				}).Where(c => c != null);
		}

		private void SetAvailableForBuyingResKit()
		{
			// Opens its own user read because it runs from an item's buy event rather than from a
			// refresh.
			using (Model.Gameplay.UserReadContext user = AppModel.ReadUserOrUseCurrent())
			{
				// At the limit, only per-tick updates are enabled and the label is left as it is;
				// the next RefreshOnNormalized tick writes the countdown.
				if (user.BlackMarket.BoughtResourceItemsCount == StaticData.Current.ResourcesKitsLimits.First(l =>
						user.Experience.Level <= l.UpperUserLevel).MaxKitsBoughtPerDay)
				{
					Subscriber.EnableOnNormalized();
					return;
				}
				ShowResKitBuyingLimit(user);
			}
		}

		private void ShowResKitBuyingLimit(Model.Gameplay.UserReadContext user)
		{
			string availableLabel = Localizer.Instance.Localize("forms-blackMarket-items-resKitLimit-buyingLimit");
			int maxItemsPerLimit = StaticData.Current.ResourcesKitsLimits.First(l =>
					user.Experience.Level <= l.UpperUserLevel).MaxKitsBoughtPerDay;
			// For example, a tier maximum of 5 with 2 bought shows the label followed by 3.
			int leftProducts = maxItemsPerLimit - user.BlackMarket.BoughtResourceItemsCount;
			AvailableResourceKitsAmount.Set(string.Format("{0} {1}", availableLabel, leftProducts));
		}

		private void ShowLeftTimeToUnlockBuing(Model.Gameplay.UserReadContext user)
		{
			string availableInLabel = Localizer.Instance.Localize("forms-blackMarket-items-resKitLimit-buyingAvailableIn");
			AvailableResourceKitsAmount.Set(string.Format("{0} {1}", availableInLabel,
					DateFormatHelper.GetDateTimeString(GetLeftTimeToUnlockBuying(user), DateFormatModes.Full)));
		}

		private TimeSpan GetLeftTimeToUnlockBuying(Model.Gameplay.UserReadContext user)
		{
			// Counts down to the next midnight of the server's UTC date. For example, a server
			// time of 22:30 and a user normalization time of 22:30 give 1 hour 30 minutes.
			var limitDate = AppModel.ServerTime.UtcNow.Date.AddDays(1);
			var curUserTime = user.Normalization.Time;
			return limitDate - curUserTime;
		}

		public enum Tab
		{
			Resource,
			Contruction,
			Items
		}

		public class State
		{
			public Tab TabToOpen;
			public int ScrollToSceneObjectTypeId;
		}

		private void CheckEmptyState()
		{
			if (_currentState == null)
			{
				_currentState = new State();
			}
		}

		/// <summary>
		/// The four OnShow handlers work as an accordion. Each one toggles its own section and
		/// closes the other three, so pressing an open section again leaves all four closed.
		/// </summary>
		public void OnShowAcc()
		{
			ShowAcc.Set(!ShowAcc);
			ShowMoney.Set(false);
			ShowUranium.Set(false);
			ShowTitanite.Set(false);
		}

		public void OnShowUranium()
		{
			ShowAcc.Set(false);
			ShowMoney.Set(false);
			ShowUranium.Set(!ShowUranium);
			ShowTitanite.Set(false);
		}

		public void OnShowTitanite()
		{
			ShowAcc.Set(false);
			ShowMoney.Set(false);
			ShowUranium.Set(false);
			ShowTitanite.Set(!ShowTitanite);
		}

		public void OnShowMoney()
		{
			ShowAcc.Set(false);
			ShowMoney.Set(!ShowMoney);
			ShowUranium.Set(false);
			ShowTitanite.Set(false);
		}
	}
}
