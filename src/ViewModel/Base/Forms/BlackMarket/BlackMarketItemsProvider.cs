/*
 * Builds the lists of black market entries that the UI shows for each kind of item: boosts, gem
 * chests, teleports, VIP items, resource packs and effects. Most getters go through DefaultGetter
 * into GetMergedItems, which reads the static items of one or more type ids, filters them, and
 * merges those whose rounded sort key matches into one Parameters entry. That entry's count is
 * summed over the user's stock. The State value decides which items can stand for an entry and
 * whether entries with no stock are dropped. Feature settings or user data switch some lists off
 * entirely, returning an empty sequence.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop;
using Assets.Model.Gameplay.Shop;
using Assets.Model.Base.Gameplay.Shop.BlackMarket;
using Assets.Model.Gameplay.Shop.BlackMarket;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.Model.Common.Misc;

#endregion

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
    /// <summary>
    /// Stateless; every result is computed fresh from StaticData.Current, AppModel.Settings and the
    /// passed user context.
    /// </summary>
    public static class BlackMarketItemsProvider
    {
        #region Enums

        /// <summary>
        /// Selects which items a getter returns: everything, only items usable for a purchase
        /// (usually those with a price), or only items the user holds at least one of.
        /// </summary>
        public enum State
        {
            AllItems,
            BuyableItems,
            OwnItemsOnly,
        }

        #endregion

        #region Static

        /// <summary>
        /// Ranks resource boost items for sorting: Money 0, Titanite 1, Uranium 2, and 3 for boosts
        /// whose resources map to no single type. Any other item gets -1, which callers treat as
        /// excluded.
        /// </summary>
        private static int GetResourceBoostIndex(BlackMarketItem item)
        {
            if (item.ItemTypeId != BlackMarketItemTypeId.ResourceBoostItems)
                return -1;

            var type = BlackMarketItemHelper.GetResourceBoostTypeId(item.ResourcesBoostData.Resources);
            // A null type id is allowed a rank only when the newer resource boosts are switched
            // on, so those boosts vanish from the list otherwise.
            if (type == null)
                return AppModel.Settings.Features.NewResourceBoostsEnabled ? 3 : -1;

            switch (type.Value)
            {
                case ResourceTypeId.Money:
                    return 0;
                case ResourceTypeId.Titanite:
                    return 1;
                case ResourceTypeId.Uranium:
                    return 2;
                default:
                    return -1;
            }
        }

        public static IEnumerable<BlackMarketItem> ItemsByType(BlackMarketItemTypeId type)
        {
            // The per-type table is indexed by the enum's integer value, so every type id used
            // here needs a slot in that table.
            return StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[(int)type];
        }

        /// <summary>
        /// Unlike the merged getters, each boost keeps its own entry with its own count rather than
        /// being combined by key.
        /// </summary>
        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetResourceAccelerationItems(UserReadContext user, State state)
        {
            var list = new List<BlackMarketItemBaseContext.Parameters>();

            foreach (var item in ItemsByType(BlackMarketItemTypeId.ResourceBoostItems))
            {
                var count = user.BlackMarket.GetItemsCount(item.Id);
                // Items ranked -1 never pass, whatever the state.
                var pass = GetResourceBoostIndex(item) >= 0;

                switch (state)
                {
                    case State.AllItems:
                        break;
                    case State.BuyableItems:
                        // In AllItems the item is kept even without a price, and in OwnItemsOnly
                        // even with a price but no stock.
                        pass &= item.HasPrice;
                        break;
                    case State.OwnItemsOnly:
                        pass &= count > 0;
                        break;
                }

                if (pass)
                    list.Add(GetNewItem(item, state == State.OwnItemsOnly, count));
            }

            // Orders by rank first, then by duration descending (i2 before i1). For example, Money
            // boosts of 24h and 1h come before any Titanite boost, and the 24h boost comes first.
            list.Sort((i1, i2) =>
            {
                var res = GetResourceBoostIndex(i1.Item).CompareTo(GetResourceBoostIndex(i2.Item));
                return res != 0
                    ? res
                    : i2.Item.ResourcesBoostData.DurationSeconds.CompareTo(i1.Item.ResourcesBoostData.DurationSeconds);
            });

            return list;
        }

        /// <summary>
        /// Count goes to the constructor. IsOwnItem only records which list the entry was built
        /// for, and is not computed from the count.
        /// </summary>
        public static BlackMarketItemBaseContext.Parameters GetNewItem(BlackMarketItem item, bool isOwnItem, int count)
        {
            var param = new BlackMarketItemBaseContext.Parameters(count) { IsOwnItem = isOwnItem, Item = item };
            return param;
        }

        /// <summary>
        /// Entries come back in ascending key order from the SortedDictionary. The filter decides
        /// whether an item is considered at all. canUseFilter decides whether it may become the
        /// entry's displayed Item. keySelector groups items, because items whose keys round to the
        /// same int share one entry.
        /// </summary>
        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetMergedItems(
            UserReadContext user,
            State state,
            Func<BlackMarketItem, bool> filter,
            Func<BlackMarketItem, bool> canUseFilter,
            Func<BlackMarketItem, double> keySelector,
            params BlackMarketItemTypeId[] types)
        {
            // Keyed by the rounded key, so types scanned later merge into entries created by
            // earlier types when their keys match.
            var dict = new SortedDictionary<int, BlackMarketItemBaseContext.Parameters>();
            for (var i = 0; i < types.Length; i++)
            {
                var type = types[i];

                foreach (var item in ItemsByType(type))
                {
                    // Skips items listed under a type slot whose own ItemTypeId differs from the
                    // requested type.
                    if (type != item.ItemTypeId || !filter(item))
                        continue;

                    AddToDictionary(dict, keySelector(item), item, state, canUseFilter(item), user.BlackMarket.GetItemsCount(item.Id));
                }
            }

            // Drops entries where no item passed canUseFilter, even if they hold stock. In
            // OwnItemsOnly it also drops entries whose summed count is zero.
            return dict.Values.Where(p => p.Item != null && (state != State.OwnItemsOnly || p.Count > 0));
        }

        /// <summary>
        /// Creates or updates the entry for one item. The first item seen for a key creates the
        /// entry. Each later usable item replaces the displayed Item, so the last usable item in
        /// scan order wins.
        /// </summary>
        private static void AddToDictionary(
            IDictionary<int, BlackMarketItemBaseContext.Parameters> dict,
            double key,
            BlackMarketItem item,
            State state,
            bool canUse,
            int count)
        {
            BlackMarketItemBaseContext.Parameters param;
            // Rounding merges near keys: durations of 3600.2 and 3599.8 both land on key 3600.
            var k = (int)Math.Round(key);

            if (!dict.TryGetValue(k, out param))
            {
                // The entry starts with count 0, and counts are added below, so a key shared by
                // several items ends up with their total.
                param = new BlackMarketItemBaseContext.Parameters(0) { Item = canUse ? item : null, IsOwnItem = state == State.OwnItemsOnly };
                dict[k] = param;
            }
            else if (canUse)
                param.Item = item;

            // Items with no stock leave ItemId and Count untouched, so ItemId always names an item
            // the user actually holds.
            if (count <= 0)
                return;

            // With several stocked items under one key, ItemId ends as the last one scanned. Two
            // items holding 2 and 1 give Count 3.
            param.ItemId = item.Id;
            param.Count += count;
        }

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetConstructionItems(UserReadContext user, State state)
        {
            // Only boosts with a positive build time are kept, grouped by that time, so boosts of
            // equal duration show as one entry.
            return DefaultGetter(user, BlackMarketItemTypeId.BoostItems, state, i => i.BoostData.TimeSeconds > 0, keySelector: i => i.BoostData.TimeSeconds);
        }

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetGemChestItems(UserReadContext user, State state)
        {
            if (!AppModel.Settings.Features.Unit.GemsEnabled)
                return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();

            // The upper id bound is narrower when listing purchasable chests. The range is
            // inclusive and starts at Gem2ChestsLvl1.
            var maxId = (BlackMarketItemId)(state == State.BuyableItems ? 404 : 411);
            return GetMergedItems(
                user, state, i =>
                    IsFit(i, maxId, BlackMarketItemId.Gem2ChestsLvl1),
                i => state != State.BuyableItems || i.HasPrice,
                i => state == State.BuyableItems ? i.OriginalPrice.GoldMoney : i.Id, BlackMarketItemTypeId.GemChestItems);
        }

        /// <summary>
        /// Sort key for gem removal: a slot activator gets 0 when slot keys are enabled, and a
        /// removal item gets the gem level it removes to. -1 means the item is excluded.
        /// </summary>
        private static int GetGemRemovalIndex(BlackMarketItem item, bool slotKeyEnabled)
        {
            if (item == null)
                return -1;

            // Slot activators take precedence over removal data when an item carries both.
            if (slotKeyEnabled && item.SlotActivatorData != null)
                return 0;

            return item.GemRemovalData == null ? -1 : item.GemRemovalData.GemLevelTo;
        }

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetGemRemovalItems(UserReadContext user, State state, bool slotKeyEnabed = true)
        {
            // Scans slot activators before removal items. All slot activators share key 0, so they
            // collapse into one entry that lists first.
            return GetMergedItems(user, state,
                i =>
                (slotKeyEnabed && i.SlotActivatorData != null || i.GemRemovalData != null)
                && GetGemRemovalIndex(i, slotKeyEnabed) >= 0,
                i => state != State.BuyableItems || i.HasPrice, i => GetGemRemovalIndex(i, slotKeyEnabed), BlackMarketItemTypeId.SlotActivatorItems, BlackMarketItemTypeId.GemRemovalItems);
        }

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetTeleportItems(UserReadContext user, State state)
        {
            // Without a map position the user gets no teleport list at all.
            return user.MapPos == null
                ? Enumerable.Empty<BlackMarketItemBaseContext.Parameters>()
                : DefaultGetter(user, BlackMarketItemTypeId.SectorTeleportItems, state, keySelector: i => state == State.BuyableItems ? i.OriginalPrice.GoldMoney : i.Id);
        }

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetSendTroopsBoostItems(UserReadContext user, State state)
        {
            if (!AppModel.Settings.Features.MovementBoostsEnabled)
                return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();

            // Picks, from the generic boost items, only those with a positive speed-up
            // coefficient.
            return GetMergedItems(
                user, state, i => i.BoostData.SpeedUpCoeficient > 0, i => state != State.BuyableItems || i.HasPrice,
                i => state == State.BuyableItems ? i.OriginalPrice.GoldMoney : i.Id,
                BlackMarketItemTypeId.BoostItems);
        }

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetConstructionBlocksItems(UserReadContext user, State state)
        {
            // Purchasable blocks are hidden once the invitation allowance left is zero, but owned
            // blocks can still be listed.
            if (state == State.BuyableItems && user.Invitation.GetLeftConstructionBlocks() == 0)
                return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();

            return DefaultGetter(
                user, BlackMarketItemTypeId.ConstructionPointItems, state,
                keySelector: i => state == State.BuyableItems ? i.OriginalPrice.GoldMoney : i.Id);
        }

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetAllianceCityTeleportItems(UserReadContext user, State state)
        {
            // Requires both the alliance city static data and the feature setting.
            if (StaticData.Current.AllianceCityData == null || !AppModel.Settings.Features.AllianceCitiesEnabled)
                return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();

            return DefaultGetter(
                user, BlackMarketItemTypeId.AllianceCityTeleportItems, state,
                keySelector: i => state == State.BuyableItems ? i.OriginalPrice.GoldMoney : i.Id);
        }

        private static bool HaveAdditionalWorker(UserReadContext user)
        {
            // Each link of the worker chain is null-checked, so a user without worker data simply
            // yields false.
            return user.Workers != null && user.Workers.Workers != null && user.Workers.Workers.Any(worker => worker.IsTemporary());
        }

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetVipActivators(UserReadContext user, State state)
        {
            // A user at VIP level 0 gets no activator list in any state.
            if (user.Vip.VipLevel == 0)
                return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();

            // For purchase, an activator is usable only if it has a price, defines both level
            // bounds, and the user's level lies within them inclusive. Entries are grouped by
            // duration.
            return GetMergedItems(
                user, state, i => true,
                i => state == State.BuyableItems
                ? i.HasPrice && i.VipActivatorData.MinLevel != null && user.Vip.VipLevel >= i.VipActivatorData.MinLevel && i.VipActivatorData.MaxLevel != null && user.Vip.VipLevel <= i.VipActivatorData.MaxLevel
                : true,
                i => i.VipActivatorData.DurationSeconds,
                BlackMarketItemTypeId.VipActivatorItems);
        }

        /// <summary>
        /// The misc items of the VIP group (sector updates, construction workers and, when
        /// withDiscardSkills is set, skill discards), one entry per item in static data order.
        /// </summary>
        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetVipItems(UserReadContext user, State state, bool withDiscardSkills)
        {
            // OwnItemsOnly keeps items with stock, BuyableItems keeps items with a price, and
            // AllItems keeps everything that passed the first filter.
            return StaticData.Current.BlackMarketData.Items
                .Where(i => i.UpdateSectorData != null || i.ConstructionWorkersData != null || (withDiscardSkills && i.DiscardSkillsData != null))
                .Select(i => GetNewItem(i, state == State.OwnItemsOnly, user.BlackMarket.GetItemsCount(i.Id)))
                .Where(p => state == State.OwnItemsOnly ? p.Count > 0 : state != State.BuyableItems || p.Item.HasPrice);
        }

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetVipPoints(UserReadContext user, State state)
        {
            // Grouped by the number of points an item grants, so packs of equal points merge.
            return DefaultGetter(user, BlackMarketItemTypeId.VipPointItems, state, keySelector: i => i.VipPointsData.Points);
        }

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetSpecialItems(UserReadContext user, State state)
        {
            // Inclusive id range given as max then min. canUseFilter always returns true here, so
            // even in BuyableItems an item without a price can become an entry.
            return DefaultGetter(user, BlackMarketItemTypeId.UpgradePackItems,
                state, i => IsFit(i, BlackMarketItemId.ItemUpgradeTechnology2Pack500, BlackMarketItemId.ItemUpgradeBuildingPack1), i => true);
        }

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetInventoryKeyItems(UserReadContext user, State state)
        {
            // Inclusive id range from InventoryKeyUncommonTier1 up to InventoryKeyEpicTier4. The
            // other parameters use DefaultGetter's defaults.
            return DefaultGetter(user, BlackMarketItemTypeId.InventoryKeyItems,
                state, i => IsFit(i, BlackMarketItemId.InventoryKeyEpicTier4, BlackMarketItemId.InventoryKeyUncommonTier1));
        }

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetCancelUnitItems(UserReadContext user, State state)
        {
            if (!AppModel.Settings.Features.CancelUnitEnabled)
                return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();

            return DefaultGetter(user, BlackMarketItemTypeId.CancelUnitItems, state);
        }

        /// <summary>
        /// resType narrows purchasable items to those whose price in that resource is positive. A
        /// null resType accepts any priced item.
        /// </summary>
        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetAutoHideItems(UserReadContext user, State state, ResourceTypeId? resType = null)
        {
            if (!AppModel.Settings.Features.UnitAutoHideEnabled)
                return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();

            return GetMergedItems(user,
                state,
                i => i.EffectData.TypeId == EffectTypeId.UserAutoMoveTroopsBunker,
                i => state != State.BuyableItems || i.HasPrice && (resType == null || i.OriginalPrice.FromType(resType.Value) > 0),
                i => state == State.OwnItemsOnly ? i.EffectData.TimeSeconds : i.Id, BlackMarketItemTypeId.EffectItems);
        }

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetResetDailyItems(UserReadContext user, State state, ResourceTypeId? resType = null, DailyQuestKind? questKind = null)
        {
            // An absent daily quest state yields an empty list as well as a disabled feature does.
            if (!AppModel.Settings.Features.ResetDailyEnabled || user.Quests.DailyQuestData == null)
                return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();

            return GetMergedItems(user,
                state,
                i => i.HasPrice && (questKind == null || i.ResetDaily.DailyQuestKind == questKind && questKind != null),
                i => state != State.BuyableItems || i.HasPrice && (resType == null || i.OriginalPrice.FromType(resType.Value) > 0),
                state == State.OwnItemsOnly ? (Func<BlackMarketItem, double>)(i => (int)i.ResetDaily.DailyQuestKind) : i => i.Id, BlackMarketItemTypeId.ResetDailyItems);
        }

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetAdditionalRaidLocationsItems(UserReadContext user, State state)
        {
            // The purchasable list is hidden when the helper rejects display for this user. Owned
            // items are still listed.
            if (state == State.BuyableItems && !BlackMarketItemHelper.ValidateAditionalLocationsItemDisplay(user))
                return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();

            return DefaultGetter(user, BlackMarketItemTypeId.AdditionalRaidLocationsItems, state,
                keySelector: i => state == State.BuyableItems ? i.OriginalPrice.GoldMoney : i.Id);
        }

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetConsumptionBoostItems(UserReadContext user, State state)
        {
            if (!AppModel.Settings.Features.NewResourceBoostsEnabled)
                return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();

            return DefaultGetter(user, BlackMarketItemTypeId.ResourceConsumptionItems, state);
        }

        /// <summary>
        /// Lists every priced resource kit of one resource type with the user's counts, without
        /// filtering by stock. IsOwnItem is always false.
        /// </summary>
        public static IEnumerable<BlackMarketItemBaseContext.Parameters> CreateResKitCollection(UserReadContext user, ResourceTypeId resTypeId)
        {
            var all = ItemsByType(BlackMarketItemTypeId.ResourceItems)
                .Where(item => item.HasPrice && !item.OriginalPrice.IsEmpty() &&
                               BlackMarketItemHelper.GetResourceTypeId(item.ResourcesData.Resources) == resTypeId).ToList();
            // Ascending by uranium, then titanite, then money, then construction items, so the
            // smallest kits come first.
            all.Sort((left, right) =>
            {
                Resources l = left.ResourcesData.Resources, r = right.ResourcesData.Resources;
                var res = l.Uranium.CompareTo(r.Uranium);
                if (res != 0)
                    return res;
                res = l.Titanite.CompareTo(r.Titanite);
                if (res != 0)
                    return res;
                res = l.Money.CompareTo(r.Money);
                return res == 0 ? l.ConstructionItems.CompareTo(r.ConstructionItems) : res;
            });

            return all.Select(item => GetNewItem(item, false, user.BlackMarket.GetItemsCount(item.Id)));
        }

        /// <summary>
        /// Items must match one of ids and have a price. In BuyableItems they must also cost
        /// something in resType when one is given. With an empty ids array the result is empty.
        /// </summary>
        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetEffectItems(UserReadContext user, State state, ResourceTypeId? resType = null, params EffectTypeId[] ids)
        {
            return GetMergedItems(user, state, i => ids.Contains(i.EffectData.TypeId) && i.HasPrice &&
                                                             (state != State.BuyableItems || (resType == null || i.OriginalPrice.FromType(resType.Value) > 0)),
                    i => true, i => state == State.OwnItemsOnly ? i.EffectData.Power ?? 0 : i.Id,
                    BlackMarketItemTypeId.EffectItems);
        }

        /// <summary>
        /// Returns the effect ids whose settings are enabled, in attack-then-defence order. The
        /// array may be empty.
        /// </summary>
        public static EffectTypeId[] GetIncreasePowerIds()
        {
            var list = new List<EffectTypeId>();
            if (AppModel.Settings.Features.BlackMarket.EffectAttackPowerBonusEnabled)
                list.Add(EffectTypeId.UserAttackPowerBonus);
            if (AppModel.Settings.Features.BlackMarket.EffectDefensePowerBonusEnabled)
                list.Add(EffectTypeId.UserDefensePowerBonus);
            return list.ToArray();
        }

        /// <summary>
        /// Defaults: every item passes the filter; items are usable unless listing for purchase
        /// without a price; the key is the item id, which keeps each item in its own entry.
        /// </summary>
        private static IEnumerable<BlackMarketItemBaseContext.Parameters> DefaultGetter(UserReadContext user, BlackMarketItemTypeId type, State state,
            Func<BlackMarketItem, bool> filter = null, Func<BlackMarketItem, bool> canUseFilter = null, Func<BlackMarketItem, double> keySelector = null)
        {
            return GetMergedItems(user, state,
                i => filter == null || filter(i),
                i => canUseFilter != null ? canUseFilter(i) : state != State.BuyableItems || i.HasPrice,
                i => keySelector != null ? keySelector(i) : i.Id, type);
        }

        /// <summary>
        /// Both bounds are inclusive. Callers pass the upper bound first.
        /// </summary>
        private static bool IsFit(BlackMarketItem item, BlackMarketItemId maxId, BlackMarketItemId minId)
        {
            return item != null && item.Id >= (int)minId && item.Id <= (int)maxId;
        }

        /// <summary>
        /// Lazily yields one pack per missing resource with a positive amount, in uranium,
        /// titanite, money order. A null argument yields nothing.
        /// </summary>
        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetResPackItemsParametersList(UserReadContext user, Resources missingResources)
        {
            if (missingResources != null)
            {
                if (missingResources.Uranium > 0)
                    yield return GetResourcePackByType(user, ResourceTypeId.Uranium, missingResources.Uranium);

                if (missingResources.Titanite > 0)
                    yield return GetResourcePackByType(user, ResourceTypeId.Titanite, missingResources.Titanite);

                if (missingResources.Money > 0)
                    yield return GetResourcePackByType(user, ResourceTypeId.Money, missingResources.Money);

            }
        }

        /// <summary>
        /// Only the final element gets IsLastInList true. All earlier ones are reset to false, so a
        /// list reused after changes stays consistent.
        /// </summary>
        public static void SetListIndexFlag(List<BlackMarketItemBaseContext.Parameters> itemsList)
        {
            if (itemsList == null)
                return;

            for (var i = 0; i < itemsList.Count; i++)
            {
                var param = itemsList[i];
                param.IsLastInList = i == itemsList.Count - 1;
            }
        }

        #endregion

        #region Nongeneric

        /// <summary>
        /// Resource packs of one type, largest first by GetAny. For owned items the user must hold
        /// some. Otherwise the shop must return a price.
        /// </summary>
        private static IEnumerable<BlackMarketItem> GetBlackMarketItemsByType(UserReadContext user, ResourceTypeId typeId, bool ownItems)
        {
            return from item in
                       ItemsByType(BlackMarketItemTypeId.ResourceItems).OrderByDescending(item => item.ResourcesData.Resources.GetAny()) where ((ownItems || user.Shop.GetBlackMarketItemPrice(item) != null)
                           && BlackMarketItemHelper.GetResourceTypeId(item.ResourcesData.Resources) == typeId
                           && (!ownItems || user.BlackMarket.GetItemsCount(item.Id) > 0)) select item;
        }

        /// <summary>
        /// Owned packs are preferred. Only when the user owns none of this type does it fall back
        /// to purchasable ones, and IsOwnItem records which pool was used.
        /// </summary>
        private static BlackMarketItemBaseContext.Parameters GetResourcePackByType(UserReadContext user, ResourceTypeId typeId, double missingValue)
        {
            var isOwnItem = true;
            var dict = GetBlackMarketItemsByType(user, typeId, true).ToList();
            if (dict.Count == 0)
            {
                isOwnItem = false;
                dict = GetBlackMarketItemsByType(user, typeId, false).ToList();
            }

            BlackMarketItem selectedItem = null;

            // The list is descending, so starting from the largest pack and moving to each smaller
            // pack that still exceeds the need ends on the smallest pack above it. Packs of 10000,
            // 5000 and 1000 with 3000 missing select 5000. With 20000 missing, nothing smaller
            // exceeds the need and 10000 stays.
            for (var i = 0; i < dict.Count; i++)
            {
                if (i == 0)
                {
                    selectedItem = dict[i];
                    continue;
                }

                var currentViewValue = dict[i].ResourcesData.Resources.GetAny();

                if (currentViewValue > missingValue)
                    selectedItem = dict[i];
            }

            // With no pack in either pool, the entry has a null Item and a count of 0.
            return GetNewItem(selectedItem, isOwnItem, selectedItem == null ? 0 : user.BlackMarket.GetItemsCount(selectedItem.Id));
        }

        #endregion
    }
}
