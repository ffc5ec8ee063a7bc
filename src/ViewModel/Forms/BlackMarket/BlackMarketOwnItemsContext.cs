/*
 * Builds the view of black market items the user already owns, split into eight categories, each
 * with a collection and a visibility flag. Refresh fills every collection from a catalogue source
 * filtered to items whose owned count is above zero. It then sets each category's visibility from
 * whether its collection has entries and sets NoItems when all eight are empty. Subscribe hands
 * the market's item-change event to the base subscriber. Some categories also tweak their entries:
 * boosts hide their buttons, while VIP activators, VIP points and construction blocks force the
 * button and show storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
namespace Assets.ViewModel.Forms.BlackMarket
{
    public class BlackMarketOwnItemsContext : RefreshableContext
    {
        public readonly Collection<BlackMarketItemContext> CrystalsCollection = new Collection<BlackMarketItemContext>();
        public readonly Collection<BlackMarketItemContext> ResourcesBoostsCollection = new Collection<BlackMarketItemContext>();
        public readonly Collection<BlackMarketItemContext> BoostsCollection = new Collection<BlackMarketItemContext>();
        public readonly Collection<BlackMarketItemContext> ResourcesPacksCollection = new Collection<BlackMarketItemContext>();
        public readonly Collection<BlackMarketItemContext> VipItemsCollection = new Collection<BlackMarketItemContext>();
        public readonly Collection<BlackMarketItemContext> VipActivatorsCollection = new Collection<BlackMarketItemContext>();
        public readonly Collection<BlackMarketItemContext> VipPointsCollection = new Collection<BlackMarketItemContext>();
        public readonly Collection<BlackMarketItemContext> ConstructionBlocksCollection = new Collection<BlackMarketItemContext>();

        public readonly BoolProperty ResourcesPacksVisibility = new BoolProperty();
        public readonly BoolProperty CrystalsVisibility = new BoolProperty();
        public readonly BoolProperty ResourcesBoostsVisibility = new BoolProperty();
        public readonly BoolProperty BoostsVisibility = new BoolProperty();
        public readonly BoolProperty VipItemsVisibility = new BoolProperty();
        public readonly BoolProperty VipActivatorsVisibility = new BoolProperty();
        public readonly BoolProperty VipPointsVisibility = new BoolProperty();
        public readonly BoolProperty ConstructionBlocksVisibility = new BoolProperty();
        /// <summary>
        /// Set by Refresh to true only when all eight category visibility flags are false.
        /// </summary>
        public readonly BoolProperty NoItems = new BoolProperty();

        protected override void Subscribe(UserReadContext user)
        {
            // ItemsChanged on the user's black market is the only event this context enables.
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            FillCrystalsList(user);
            FillBoostsList(user);
            FillResourcesBoostsList(user);
            FillVipItemsList(user);
            FillResourcesKits(user);
            FillVipActivators(user);
            FillVipPoints(user);
            FillConstructionBlocks(user);

            // The flags read the collections, so every fill call must run before this point; moved
            // earlier, they would reflect the previous refresh's contents.
            CrystalsVisibility.Set(CrystalsCollection.Any());
            BoostsVisibility.Set(BoostsCollection.Any());
            ResourcesBoostsVisibility.Set(ResourcesBoostsCollection.Any());
            VipItemsVisibility.Set(VipItemsCollection.Any());

            ResourcesPacksVisibility.Set(ResourcesPacksCollection.Any());
            VipActivatorsVisibility.Set(VipActivatorsCollection.Any());
            VipPointsVisibility.Set(VipPointsCollection.Any());
            ConstructionBlocksVisibility.Set(ConstructionBlocksCollection.Any());
            // BoolProperty is used here as a bool, and these flags were just set above, so this
            // line must stay after them.
            NoItems.Set(!CrystalsVisibility && !BoostsVisibility && !ResourcesBoostsVisibility && !VipItemsVisibility &&
                        !ResourcesPacksVisibility && !VipActivatorsVisibility && !VipPointsVisibility && !ConstructionBlocksVisibility);
        }

        private void FillVipActivators(UserReadContext user)
        {
            // The catalogue list is cut down to owned entries (count above zero) before it reaches
            // the collection.
            VipActivatorsCollection.Set(BlackMarketItemsContext.GetVipActivators(user, true).Where(context => user.BlackMarket.GetItemsCount(context.Id) > 0));
            // The loop changes the contexts now held by the collection, so each kept activator
            // forces its button and shows its storage.
            foreach (var item in VipActivatorsCollection)
            {
                item.ForceShowButton = true;
                item.StorageVisibility.Set(true);
            }
        }

        private void FillVipPoints(UserReadContext user)
        {
            VipPointsCollection.Set(BlackMarketItemsContext.GetVipPoints(user).Where(context => user.BlackMarket.GetItemsCount(context.Id) > 0));
            foreach (var item in VipPointsCollection)
            {
                item.ForceShowButton = true;
                item.StorageVisibility.Set(true);
            }
        }

        private void FillConstructionBlocks(UserReadContext user)
        {
            ConstructionBlocksCollection.Set(BlackMarketItemsContext.GetConstructionBlocksItems(true).Where(context => user.BlackMarket.GetItemsCount(context.Id) > 0));
            foreach (var item in ConstructionBlocksCollection)
            {
                item.ForceShowButton = true;
                item.StorageVisibility.Set(true);
            }
        }

        private void FillResourcesKits(UserReadContext user)
        {
            // Resource packs arrive grouped as uranium, titanite, then money, each group sorted on
            // its own.
            ResourcesPacksCollection.Set(GetResourceKitItems(user));
        }

        private void FillVipItemsList(UserReadContext user)
        {
            VipItemsCollection.Set(BlackMarketItemsContext.GetVipItems().Where(context => user.BlackMarket.GetItemsCount(context.Id) > 0));
        }

        private void FillCrystalsList(UserReadContext user)
        {
            // ToList runs the query once, so the contexts are created here rather than each time
            // the sequence is enumerated.
            var items = GetCrystalItems(user).ToList();
            CrystalsCollection.Set(items);
        }

        private void FillBoostsList(UserReadContext user)
        {
            // ToList fixes the instances, so the HideButtons change made in the loop applies to
            // the same contexts passed to BoostsCollection.Set.
            var items = BlackMarketItemsContext.GetConstructionItems().Where(context => user.BlackMarket.GetItemsCount(context.Id) > 0).ToList();
            foreach (var item in items)
            {
                item.HideButtons.Set(true);
            }

            BoostsCollection.Set(items);
        }

        private void FillResourcesBoostsList(UserReadContext user)
        {
            var items = BlackMarketItemsContext.GetResourceAccelerationItems(user).Where(context => user.BlackMarket.GetItemsCount(context.Id) > 0).ToList();
            ResourcesBoostsCollection.Set(items);
        }

        private IEnumerable<BlackMarketItemContext> GetCrystalItems(UserReadContext user)
        {
            // Keeps non-null entries with resource data, a GoldMoney amount that is nonzero in
            // either sign, and an owned count above zero. It sorts them ascending by GoldMoney and
            // numbers them by sorted position. Example: owned entries worth 500, 100 and 0 give
            // 100 at index 0 and 500 at index 1, and the 0 entry is dropped.
            return StaticData.Current.BlackMarketData.Items
                    .Where(itemType => itemType != null && itemType.ResourcesData != null && Math.Abs(itemType.ResourcesData.Resources.GoldMoney) > double.Epsilon && user.BlackMarket.GetItemsCount(itemType.Id) > 0)
                    .OrderBy(itemType => itemType.ResourcesData.Resources.GoldMoney)
                    .Select((itemType, index) => ContextUtils.Make<BlackMarketItemContext, BlackMarketItemContext.Params>(new BlackMarketItemContext.Params {Index = index, Item = itemType}));
        }

        private IEnumerable<BlackMarketItemContext> GetResourceKitItems(UserReadContext user)
        {
            // Each group is built by its own call, so Index restarts at 0 for uranium, titanite
            // and money alike.
            return CreateResKitCollection(user, ResourceTypeId.Uranium)
                    .Concat(CreateResKitCollection(user, ResourceTypeId.Titanite)
                    .Concat(CreateResKitCollection(user, ResourceTypeId.Money)));
        }

        private IEnumerable<BlackMarketItemContext> CreateResKitCollection(UserReadContext user, ResourceTypeId resTypeId)
        {
            var items = StaticData.Current.BlackMarketData.Items;
            var list = new List<BlackMarketItemContext>();
            // An item is kept only when it is owned and BlackMarketItemHelper classifies its
            // resource bundle as the requested resource type.
            var result = items.Where(item => item.ResourcesData != null && user.BlackMarket.GetItemsCount(item.Id) > 0
                                             && BlackMarketItemHelper.GetResourceTypeId(item.ResourcesData.Resources) == resTypeId).ToList();
            // The order is ascending by Uranium, then Titanite, then Money to break ties. Example:
            // U10/T0 against U5/T100 compares 10 to 5, so the U5 item comes first. List.Sort is
            // not stable, so fully equal items may swap.
            result.Sort((item, marketItem) =>
                {
                    var itemRes = item.ResourcesData.Resources;
                    var otherItemRes = marketItem.ResourcesData.Resources;
                    int result1 = itemRes.Uranium.CompareTo(otherItemRes.Uranium);
                    if (result1 != 0)
                        return result1;
                    int result2 = itemRes.Titanite.CompareTo(otherItemRes.Titanite);
                    if (result2 != 0)
                        return result2;
                    return itemRes.Money.CompareTo(otherItemRes.Money);
                });
            // Index is the item's position after sorting, counted within this resource type only.
            foreach (var itemsWithIndex in result.Select((x, i) => new { Value = x, Index = i }))
            {
                var itemContext = ContextUtils.Make<BlackMarketItemContext, BlackMarketItemContext.Params>(new BlackMarketItemContext.Params { Index = itemsWithIndex.Index, Item = itemsWithIndex.Value });
                list.Add(itemContext);
            }
            return list;
        }
    }
}
