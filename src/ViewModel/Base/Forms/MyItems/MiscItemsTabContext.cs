/*
 * Fills the item lists of the misc tab on the My Items form with black market entries the user
 * owns. FillData takes a user read context and hands each ContextList a sequence of item
 * parameters, along with the context type used to wrap them. Most sequences come from
 * BlackMarketItemsProvider with State.OwnItemsOnly. Mission chests and blue light items instead
 * come from the user's black market items, filtered here. Each entry built by GetNewItem calls
 * MarkAsDirty when its state changes. Subclasses pass their tab links to the constructor and fill
 * ConstructionBoostsCollection, which this FillData leaves untouched.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.BlackMarket.BoostItems;
using Assets.ViewModel.Base.Forms.BlackMarket.GemChestRemoval;
using Assets.ViewModel.Base.Forms.BlackMarket.MiscItems;
using Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems;
using Assets.ViewModel.Base.Forms.BlackMarket.VIPItems;
using System;
using System.Collections.Generic;
using State = Assets.ViewModel.Base.Forms.BlackMarket.BlackMarketItemsProvider.State;

namespace Assets.ViewModel.Base.Forms.MyItems
{
	public abstract class MiscItemsTabContext : MyItemsBaseTabContext
	{
		/// <summary>
		/// One list per item group shown on the tab; each field is readonly, so FillData refills
		/// the same list through its setter rather than replacing it.
		/// </summary>
		public readonly ContextList<BlackMarketItemBaseContext> BlueLightItemsCollection = new ContextList<BlackMarketItemBaseContext>();
		public readonly ContextList<BlackMarketItemBaseContext> VipItemsCollection = new ContextList<BlackMarketItemBaseContext>();
		public readonly ContextList<BlackMarketItemBaseContext> VipActivatorsCollection = new ContextList<BlackMarketItemBaseContext>();
		public readonly ContextList<BlackMarketItemBaseContext> VipPointsCollection = new ContextList<BlackMarketItemBaseContext>();
		public readonly ContextList<BlackMarketItemBaseContext> ConstructionBlocksCollection = new ContextList<BlackMarketItemBaseContext>();
		public readonly ContextList<BlackMarketItemBaseContext> MissionChests = new ContextList<BlackMarketItemBaseContext>();
		public readonly ContextList<BlackMarketItemBaseContext> GemChestsCollection =new ContextList<BlackMarketItemBaseContext>();
		public readonly ContextList<BlackMarketItemBaseContext> GemRemovalsCollection = new ContextList<BlackMarketItemBaseContext>();
		public readonly ContextList<BlackMarketItemBaseContext> ConstructionBoostsCollection = new ContextList<BlackMarketItemBaseContext>();
		public readonly ContextList<BlackMarketItemBaseContext> ResetDailyCollection = new ContextList<BlackMarketItemBaseContext>();
		public readonly ContextList<BlackMarketItemBaseContext> InventoryKeys = new ContextList<BlackMarketItemBaseContext>();

		/// <summary>
		/// Forwards the group links that tie this tab to its categories to the base tab context.
		/// </summary>
		protected MiscItemsTabContext(params MultiTabContext<Categories>.GroupLink[] links) : base(links) { }

		/// <summary>
		/// The mission chest and blue light sequences are built with yield, so their filtering runs
		/// only when the setter walks them, not when they are passed in.
		/// </summary>
		protected override void FillData(UserReadContext user)
		{
			MissionChests.GetSetter(GetMissionChests(user)).Set<BlackMarketChestItemContext>();

			BlueLightItemsCollection.GetSetter(GetBluelightItems(user)).Set<BlackMarketBlueLightItem>();

			GemRemovalsCollection.GetSetter(BlackMarketItemsProvider.GetGemRemovalItems(user, State.OwnItemsOnly, true))
				.Set<BlackMarketGemChestRemovalItemContext>();

			GemChestsCollection.GetSetter(BlackMarketItemsProvider.GetGemChestItems(user, State.OwnItemsOnly))
				.Set<BlackMarketGemChestRemovalItemContext>();

			VipItemsCollection.GetSetter(BlackMarketItemsProvider.GetVipItems(user, State.OwnItemsOnly, true))
				.Set<BlackMarketVipItemContext>();
			VipActivatorsCollection.GetSetter(BlackMarketItemsProvider.GetVipActivators(user, State.OwnItemsOnly))
				.Set<BlackMarketVipItemContext>();
			VipPointsCollection.GetSetter(BlackMarketItemsProvider.GetVipPoints(user, State.OwnItemsOnly))
				.Set<BlackMarketVipItemContext>();

			ConstructionBlocksCollection.GetSetter(BlackMarketItemsProvider.GetConstructionBlocksItems(user, State.OwnItemsOnly))
				.Set<BlackMarketConstructionBlocksContext>();

			// Reset daily items are requested with GoldMoney as the resource type, which goes
			// straight to the provider.
			ResetDailyCollection.GetSetter(BlackMarketItemsProvider.GetResetDailyItems(user, State.OwnItemsOnly, ResourceTypeId.GoldMoney))
				.Set<BlackMarketResetDailyItemContext>();

			InventoryKeys.GetSetter(BlackMarketItemsProvider.GetInventoryKeyItems(user, State.OwnItemsOnly))
				.Set<BlackMarketInventoryKeyContext>();
		}

		/// <summary>
		/// Not called by this class's FillData; a subclass calls it to fill
		/// ConstructionBoostsCollection.
		/// </summary>
		protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetBoostsList(UserReadContext user)
		{
			return BlackMarketItemsProvider.GetConstructionItems(user, State.OwnItemsOnly);
		}

		/// <summary>
		/// Keeps black market items that are in the quest category and hold a Gear1Chest resource
		/// count above zero.
		/// </summary>
		protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetMissionChests(UserReadContext user)
		{
			foreach (var item in user.ShopStates.BlackMarket.GetBlackMarketItems(user)
					 .FindAll(i => i.IsBlackMarketQuestCategory() && i.Resources.GetResourceCount(ResourceTypeId.Gear1Chest) > 0))
			{
				// The expiry is passed on only when it is not later than user.Normalization.Time;
				// otherwise the entry gets null and so is not marked expirable.
				var exp = item.ExpiresIn(user);
				yield return GetNewItem(item, exp <= user.Normalization.Time ? exp : null);
			}
		}

		/// <summary>
		/// Keeps premium category items that pass CheckBlackMarketItem for this user; these entries
		/// never carry an expiry.
		/// </summary>
		protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetBluelightItems(UserReadContext user)
		{
			foreach (var item in user.ShopStates.BlackMarket.GetBlackMarketItems(user)
					 .FindAll(i => i.IsBlackMarketPremiumCategory() && i.CheckBlackMarketItem(user)))
			{
				yield return GetNewItem(item, null);
			}
		}

		/// <summary>
		/// IsExpirable is derived from expiryDate, so a null date always gives a non-expiring
		/// entry. The callback lets a state change in any single item mark the whole tab dirty.
		/// </summary>
		private BlackMarketItemBaseContext.Parameters GetNewItem(BlackMarketItem chest, DateTime? expiryDate)
		{
			return new BlackMarketItemBaseContext.Parameters(1)
			{
				Item = chest,
				ExpireTime = expiryDate,
				IsExpirable = expiryDate != null,
				StateChangedCallback = () => MarkAsDirty()
			};
		}
	}
}
