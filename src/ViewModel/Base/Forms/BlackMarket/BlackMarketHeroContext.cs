/*
 * Hero tab of the black market, with three groups: inventory keys, artefacts and special items.
 * Each Refresh rebuilds four context lists from BlackMarketItemsProvider and from the global-event
 * artefact lookup, including construction blocks, which have no group link of their own. A request
 * for the artefact group is redirected when the user has no artefacts. An explicit TrySetData
 * falls back to special items, while a Refresh that finds artefacts selected moves to inventory
 * keys.
 */
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Common_Libs.Extensions;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Events;
using Assets.Model.Base.Gameplay.Players;
using Assets.Model.Base.Gameplay.Shop.BlackMarket;
using Assets.Model.Gameplay.Shop.BlackMarket;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Forms.BlackMarket.MiscItems;
using Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems;
using Assets.ViewModel.Base.Forms.BlackMarket.VIPItems;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
	public class BlackMarketHeroContext : MultiTabContext<Categories>, BlackMarketBaseContext.IBMTabContext
	{
		const Categories BackupCat = Categories.InventoryKeys;

		public event System.Action<string> OnCategoryChange;

		public readonly ContextList<BlackMarketInventoryKeyContext> InventoryKeys = new ContextList<BlackMarketInventoryKeyContext>();
		public readonly ContextList<SpecialPacksContext> ArtefactItems = new ContextList<SpecialPacksContext>();
		public readonly ContextList<BlackMarketConstructionBlocksContext> ConstructionBlocks = new ContextList<BlackMarketConstructionBlocksContext>();
		public readonly ContextList<BlackMarketVipItemContext> SpecialItems = new ContextList<BlackMarketVipItemContext>();

		public readonly BoolProperty InventoryEnabled = new BoolProperty();

		public BlackMarketHeroContext()
			:
			base(
				new GroupLink(Categories.InventoryKeys),
				new GroupLink(Categories.Artefacts),
				new GroupLink(Categories.SpecialItems)
			)
		{


		}

		protected override void Subscribe(UserReadContext user)
		{
			// Ties refreshes of this tab to the user's black-market ItemsChanged notification.
			Subscriber.Enable(user.BlackMarket.ItemsChanged);
		}

		public override bool TrySetData(Categories cat)
		{
			// Example: asking for Artefacts when HaveArtefacts is false selects SpecialItems
			// instead; any other category passes through unchanged.
			return base.TrySetData(MustChangeCategory(cat) ? Categories.SpecialItems : cat);
		}

		protected override void Refresh(UserReadContext user)
		{
			// The flag mirrors the app-wide inventory feature setting and is read again on every
			// refresh.
			InventoryEnabled.Set(AppModel.Settings.Features.Inventory.Enabled);
			InventoryKeys.GetSetter(BlackMarketItemsProvider.GetInventoryKeyItems(user, BlackMarketItemsProvider.State.BuyableItems)).Set<BlackMarketInventoryKeyContext>();

			var artefacts = ArtefactItems.GetSetter(GetArtefactItems(user));
			artefacts.Set<SpecialPacksContext>(user);

			SpecialItems.GetSetter(BlackMarketItemsProvider.GetVipItems(user, BlackMarketItemsProvider.State.BuyableItems, false)).Set<BlackMarketVipItemContext>();
			ConstructionBlocks.GetSetter(BlackMarketItemsProvider.GetConstructionBlocksItems(user, BlackMarketItemsProvider.State.BuyableItems)).Set<BlackMarketConstructionBlocksContext>();

			// Runs after the lists are rebuilt. InventoryKeys never needs redirecting, so this
			// call always reaches the base TrySetData with InventoryKeys.
			if (MustChangeCategory(Data))
				TrySetData(Categories.InventoryKeys);
		}

		private bool MustChangeCategory(Categories category)
		{
			bool changeCategory;
			// Takes its own user read or the current one, because TrySetData can call this outside
			// a refresh.
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				changeCategory = category == Categories.Artefacts &&
				                 !BlackMarketItemHelper.HaveArtefacts(user, new int[0]);
			}
			return changeCategory;
		}

		/// <summary>
		/// Yields an artefact id only when the global events hold at least one black-market item of
		/// the matching kind for it; null or empty item lists are skipped.
		/// </summary>
		static IEnumerable<int> GetArtefactItems(UserReadContext user)
		{
			// Activator artefacts come first, then decrease artefacts, then luck artefacts, and
			// this fixes the order of the artefact list.
			foreach (var id in StaticData.Current.BlackMarketData.ActivatorArtifactsById.Keys)
			{
				// The activator and luck lookups convert their event type with ToOldEventType,
				// while the decrease lookup passes EventType.DecreaseArtefacts directly.
				var items = user.GlobalEvents.BlackMarket.GetItemsByKind(EnumConverter.ToOldEventType(EventType.MassActivator), id);
				if (items != null && items.Count > 0)
					yield return id;
			}

			foreach (var id in StaticData.Current.BlackMarketData.DecreaseArtifactsById.Keys)
			{
				var items = user.GlobalEvents.BlackMarket.GetItemsByKind(EventType.DecreaseArtefacts, id);

				if (items != null && items.Count > 0)
					yield return id;
			}

			foreach (var id in StaticData.Current.BlackMarketData.LuckArtifactsById.Keys)
			{
				var items = user.GlobalEvents.BlackMarket.GetItemsByKind(EnumConverter.ToOldEventType(EventType.ChangeLuck), id);

				if (items != null && items.Count > 0)
					yield return id;
			}

		}
	}
}
