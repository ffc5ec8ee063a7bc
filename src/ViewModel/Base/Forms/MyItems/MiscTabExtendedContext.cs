/*
 * Extends the misc tab with a construction boosts list and binds nine categories to it through one
 * group link. FillData runs the base fill first. It then fills ConstructionBoostsCollection from
 * GetBoostsList using the extended boost context, and sets InventoryKeys from the provider once
 * more.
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
using Assets.ViewModel.Base.Forms.BlackMarket.MiscItems;
using Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems;
using Assets.ViewModel.Base.Forms.BlackMarket.VIPItems;
using State = Assets.ViewModel.Base.Forms.BlackMarket.BlackMarketItemsProvider.State;

namespace Assets.ViewModel.Base.Forms.MyItems
{
	internal class MiscTabExtendedContext : MiscItemsTabContext
	{
		/// <summary>
		/// All nine categories go into a single GroupLink, so they share one group on this tab.
		/// </summary>
		public MiscTabExtendedContext() : base(
			new GroupLink(
				Categories.InventoryKeys,
				Categories.BlueLightItem,
				Categories.VipItems,
				Categories.GemChests,
				Categories.GemRemovals,
				Categories.SpecialItems,
				Categories.Boosts,
				Categories.ResetDailyItem,
				Categories.MiscItems
			))
		{
		}

		protected override void FillData(UserReadContext user)
		{
			// The base fill runs first, so every shared list is set before the boosts list is
			// added.
			base.FillData(user);

			ConstructionBoostsCollection.GetSetter(GetBoostsList(user))
				.Set<BlackMarketBoostItemExtendedContext>();

			InventoryKeys.GetSetter(BlackMarketItemsProvider.GetInventoryKeyItems(user, State.OwnItemsOnly))
				.Set<BlackMarketInventoryKeyContext>();
		}
	}
}
