/*
 * Answers read-only questions about one user's inventory: slots, items, dust, counters, sealed
 * data and the attack and defense bonuses that equipped items give. Most instance members read the
 * Inventory property, which passes straight through to GameData.InventoryData, so they always see
 * the user's current data. Static overloads take an explicit UserInventoryData so the same lookups
 * can run on any inventory object. Slot kinds (Storage, TempStorage, Active) come from
 * StaticData.Current.InventoryData, while lock state comes from the user's slot map and item
 * placement from each item's InventoryItemInfo.SlotId.
 */
using Assets.Model.Gameplay;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Utility;
using Assets.Model.Common.Events;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Technologies;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Users;

using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
namespace Assets.Model.Base.Gameplay.Inventory
{
    public abstract class InventoryWrapperReadOnly
    {
        /// <summary>
        /// Taken from the user in the constructor through MustBeUpdatable(); every inventory and
        /// black market read goes through this object.
        /// </summary>
        protected UserGameData GameData;
        /// <summary>
        /// Used only by GetPowderDustAmount, for the tier dust coefficient.
        /// </summary>
        protected TechnologyWrapper Technology;

        /// <summary>
        /// Created once per instance for subscribers; nothing in this class raises it.
        /// </summary>
        public UserEvent OnInventoryChanged = new UserEvent("InventoryWrapper.OnChanged");

        protected InventoryWrapperReadOnly(User user, TechnologyWrapper technology)
        {
            GameData = user.GameData.MustBeUpdatable();
            Technology = technology;
        }

        /// <summary>
        /// A null value means no inventory is loaded; HasData and several guards below depend on
        /// that. The setter lets derived classes replace the whole data object.
        /// </summary>
        protected UserInventoryData Inventory
        {
            get { return GameData.InventoryData; }
            set { GameData.InventoryData = value; }
        }

        public bool HasData { get { return Inventory != null; } }

        /// <summary>
        /// These scalar properties fall back to 0 or DateTime.MinValue when there is no data, so
        /// callers cannot tell "no data" from a real zero.
        /// </summary>
        public int LastUnlockedSlotId { get { return HasData ? Inventory.LastUnlockedSlotId : 0; } }
        
        public double DustAmount { get { return HasData ? Inventory.DustAmount : 0; } }
        public int InventoryItemsCountToday { get { return HasData ? Inventory.GivenItemCountToday : 0; } }
        public int InventoryItemsCount { get { return HasData ? Inventory.GivenItemCount : 0; } }
        public long NextInventoryItemId { get { return HasData ? Inventory.NextInventoryItemId : 0; } }
        public DateTime LastGivenItemTime { get { return HasData ? Inventory.LastGivenItemTime : DateTime.MinValue; } }
        
        public IEnumerable<SceneObject> Items
        {
            // Yields null, not an empty sequence, when there is no data, so callers must check
            // before enumerating.
            get { return HasData ? Inventory.InventoryItemsById.Values : null; }
        }

        /// <summary>
        /// The black market items the user owns that belong to the inventory: keys and chests.
        /// </summary>
        public IEnumerable<BlackMarketItem> GetInventoryItemsBlackMarket()
        {
            // Each owned entry is mapped to its static type by Id; entries with no static type, or
            // types that are neither keys nor chests, are dropped. Two owned entries with the same
            // Id yield the same type twice.
            var blackMarketData = GameData.BlackMarketData;
            if (blackMarketData == null || blackMarketData.BlackMarketItems == null)
                return Enumerable.Empty<BlackMarketItem>();
            return blackMarketData.BlackMarketItems
                .Select(item => StaticData.Current.BlackMarketData.GetType((int)item.Id))
                .Where(type => type != null && (type.InventoryKeyData != null || type.IsInventoryChestItem));
        }

        public SealedInventoryItemData GetSealedDataById(Int64 id)
        {
            return GetSealedDataById(id, Inventory);
        }

        public SealedInventoryItemData GetSealedDataById(Int64 id, UserInventoryData inventoryData)
        {
            // Returns null for an unknown id; inventoryData and its SealedItemDataById must be
            // non-null, since both are read directly.
            return inventoryData.SealedItemDataById.ContainsKey(id) ? inventoryData.SealedItemDataById[id] : null;
        }

        public UserInventorySlot GetNextUnlockedStorageSlotExcept(List<int> exceptSlotsIds)
        {
            // Walks the user's slot map in dictionary order and returns the first slot that is not
            // excluded, not locked, known to static data as Storage and holding no item. A null
            // exception list means no exclusions. Example: slot 1 locked, slot 2 Storage with an
            // item, slot 3 Storage empty gives slot 3; with [3] excluded, the result is null
            // unless a later slot qualifies.
            foreach (var slot in Inventory.InventorySlotsById)
            {
                if (exceptSlotsIds != null && exceptSlotsIds.Contains(slot.Key))
                    continue;

                if (slot.Value.Locked)
                    continue;

                var staticSlot = StaticData.Current.InventoryData.GetSlot(slot.Value.Id);
                
                if (staticSlot == null || staticSlot.Kind != InventorySlotKind.Storage)
                    continue;

                // IsSlotFree scans every item, so this loop costs items times slots.
                if (IsSlotFree(slot.Key))
                {
                    return slot.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// The argument's Type.InventoryItemInfo must be non-null, because its Group and bonuses
        /// are read without a check.
        /// </summary>
        public long? GetSameGroupActiveItemId(SceneObject item)
        {
            if (Items == null)
                return null;

            List<SceneObject> items = new List<SceneObject>();

            // Collects the items currently sitting in active slots whose group matches the given
            // item's group, in static slot order.
            foreach (InventorySlotInfo slot in StaticData.Current.InventoryData.InventorySlots)
            {
                if (!slot.IsActive())
                    continue;

                SceneObject slotItem = GetInventoryItemBySlotId(slot.Id);

                if (slotItem != null && slotItem.Type.InventoryItemInfo != null && slotItem.Type.InventoryItemInfo.Group == item.Type.InventoryItemInfo.Group)
                {
                    items.Add(slotItem);
                }
            }
            
            if (items.Count == 0)
                return null;

            // Prefers a same-group item with a shared bonus type, with the lowest Rareness first.
            // Example: A (attack, rareness 2) and B (defense, rareness 1); an attack item gives A,
            // a defense item gives B. An item with neither bonus falls back to the first collected
            // item.
            List<SceneObject> result = items.Where(i => IsEqualBonusType(i.Type.InventoryItemInfo, item.Type.InventoryItemInfo)).OrderBy(i => i.Type.InventoryItemInfo.Rareness).ToList();

            return result.Count > 0 ? result.First().Id : items.First().Id;
        }

        public bool IsEqualBonusType(InventoryItemTypeInfo first, InventoryItemTypeInfo second)
        {
            // An item with both bonuses matches any item with either one. Example: first has
            // attack 5 and defense 0, second has attack 0 and defense 3, so the result is false.
            bool isEqualAttack = first.MinBaseAttackBonus > 0 && second.MinBaseAttackBonus > 0;
            bool isEqualDefence = first.MinBaseDefenseBonus > 0 && second.MinBaseDefenseBonus > 0;
            return isEqualAttack || isEqualDefence;
        }

        public SceneObject GetInventoryItem(long id)
        {
            return GetInventoryItem(id, Inventory);
        }

        public static SceneObject GetInventoryItem(long id, UserInventoryData inventoryData)
        {
            if (inventoryData == null)
                return null;

            SceneObject result;
            // TryGetValue leaves result null when the id is absent, so unknown ids give null.
            inventoryData.InventoryItemsById.TryGetValue(id, out result);

            return result;
        }

        public SceneObject GetUpgradingInventoryItem()
        {
            if (Inventory == null)
                return null;

            foreach (var kvp in Inventory.InventoryItemsById)
            {
                SceneObject result = kvp.Value;

                if (result == null)
                    continue;

                // An in-progress construction that is not a destruction counts as an upgrade. Only
                // the first match in dictionary order is returned.
                if (result.ConstructionInfo != null && result.ConstructionInfo.IsInProgress &&
                    !result.ConstructionInfo.IsDestruction)
                {
                    return result;
                }
            }

            return null;
        }

        public SceneObject GetPowderingInventoryItem()
        {
            if (Inventory == null)
                return null;
            
            foreach (var kvp in Inventory.InventoryItemsById)
            {
                SceneObject result = kvp.Value;

                if (result == null)
                    continue;

                // The mirror of the upgrade search: an in-progress construction flagged as
                // destruction is the item being powdered.
                if (result.ConstructionInfo != null && result.ConstructionInfo.IsInProgress &&
                    result.ConstructionInfo.IsDestruction)
                {
                    return result;
                }
            }

            return null;
        }

        public SceneObject GetInventoryItemBySlotId(int slotId)
        {
            return GetInventoryItemBySlotId(slotId, Inventory);
        }

        public SceneObject GetInventoryItemBySlotId(int slotId, UserInventoryData inventoryData)
        {
            if (inventoryData == null)
                return null;

            // The && chain checks the slot match and the non-null SlotId before the cast, so
            // ItemExpired only runs for items in the requested slot. Expired temporary items count
            // as absent, and with no match the default pair's Value is null.
            var sceneObjectKvp = inventoryData.InventoryItemsById.FirstOrDefault(kvp => kvp.Value.InventoryItemInfo.SlotId == slotId 
                                                                                        && kvp.Value.InventoryItemInfo.SlotId != null 
                                                                                        && !ItemExpired(kvp.Value, (int)kvp.Value.InventoryItemInfo.SlotId) );

            return sceneObjectKvp.Value;
        }

        private bool ItemExpired(SceneObject so, int slotId)
        {
            // The slot must exist in static data, because Kind is read without a null check.
            var slot = StaticData.Current.InventoryData.GetSlot(slotId);

            if (slot.Kind != InventorySlotKind.TempStorage)
                return false;

            // Only TempStorage slots expire; items in other slot kinds never do.
            TimeSpan storageTime = AppModel.Settings.Features.Inventory.StorageTime; 
            
            // Expired once IssueTime plus StorageTime is at or before GameData.NormalizationTime.
            // Example: issued at 10:00 with a 2-hour storage time and a normalization time of
            // 12:00 gives zero seconds left, so the item is expired.
            return (so.InventoryItemInfo.IssueTime.Add(storageTime) - GameData.NormalizationTime).TotalSeconds <= 0;
        }

        public int GetTemporaryItemQuantity()
        {
            if (Inventory == null || Inventory.InventoryItemsById == null)
            {
                return 0;
            }

            // Counts unexpired items in TempStorage slots; every item with a SlotId must have that
            // slot in static data, since Kind is read directly.
            int itemCount = Inventory.InventoryItemsById.Count(kvp => kvp.Value.InventoryItemInfo.SlotId != null 
                                                                      && StaticData.Current.InventoryData.GetSlot((int)kvp.Value.InventoryItemInfo.SlotId).Kind == InventorySlotKind.TempStorage 
                                                                      && !ItemExpired(kvp.Value, (int)kvp.Value.InventoryItemInfo.SlotId));
            int slotCount = StaticData.Current.InventoryData.InventorySlots.Count(s => s.Kind == InventorySlotKind.TempStorage);

            // Capped at the number of TempStorage slots. Example: 5 live items and 3 slots gives
            // 3.
            return itemCount <= slotCount ? itemCount : slotCount;
        }

        public int GetStorageItemQuantity()
        {
            if (Inventory == null || Inventory.InventoryItemsById == null)
            {
                return 0;
            }

            // Storage items never expire, so no expiry check is made here; lock state is not
            // considered either.
            int itemCount = Inventory.InventoryItemsById.Count(kvp => kvp.Value.InventoryItemInfo.SlotId != null 
                                                                      && StaticData.Current.InventoryData.GetSlot((int)kvp.Value.InventoryItemInfo.SlotId).Kind == InventorySlotKind.Storage);

            return itemCount;
        }

        public UserInventorySlot GetActiveSlot(long itemId)
        {
            if (!HasData || Inventory.InventoryItemsById == null || Inventory.InventorySlotsById == null || StaticData.Current.InventoryData == null || StaticData.Current.InventoryData.InventorySlots == null)
            {
                return null;
            }

            SceneObject inventoryItem;

            if (!Inventory.InventoryItemsById.TryGetValue(itemId, out inventoryItem))
            {
                return null;
            }

            if (inventoryItem.Type.InventoryItemInfo == null)
            {
                return null;
            }

            // The item's group decides which slots are candidates. Slot kind and lock state are
            // not checked.
            InventoryItemGroup group = inventoryItem.Type.InventoryItemInfo.Group;

            List<int> activeSlotIds = StaticData.Current.InventoryData.InventorySlots.Where(slot => slot.InventoryItemGroups != null && slot.InventoryItemGroups.Contains(group)).Select(slot => slot.Id).ToList();

            foreach (InventorySlotInfo slot in StaticData.Current.InventoryData.InventorySlots)
            {
                if (slot.InventoryItemGroups != null && slot.InventoryItemGroups.Contains(group))
                {
                    activeSlotIds.Add(slot.Id);
                }
            }

            List<KeyValuePair<int, UserInventorySlot>> slots = new List<KeyValuePair<int, UserInventorySlot>>();

            // Keeps user slots whose ids accept the group, in the user's dictionary order.
            foreach (var slot in Inventory.InventorySlotsById)
            {
                if (activeSlotIds.Contains(slot.Key))
                {
                    slots.Add(slot);
                }
            }

            foreach (var slot in slots)
            {
                bool isFree = true;

                foreach (var kvp in Inventory.InventoryItemsById)
                {
                    // A slot counts as taken if any item points at it, including the queried item
                    // itself, so a slot the item already holds is never returned.
                    if (kvp.Value.InventoryItemInfo.SlotId != null && kvp.Value.InventoryItemInfo.SlotId.Value == slot.Value.Id)
                    {
                        isFree = false;
                    }
                }

                if (isFree)
                {
                    return slot.Value;
                }
            }
            return null;
        }

        public int? GetFreeStorageSlotId()
        {
            // Scans static Storage slots in static order and returns the first id with no item
            // whose user slot is unlocked. Items must be non-null, and each Storage slot reached
            // must exist in the user's slot map, because Locked is read on the result.
            foreach (var staticSlot in StaticData.Current.InventoryData.InventorySlots.Where(s => s.Kind == InventorySlotKind.Storage))
            {
                if (!Items.Any(i => i.InventoryItemInfo.SlotId != null && i.InventoryItemInfo.SlotId.Value == staticSlot.Id) && !GetSlot(staticSlot.Id).Locked)
                {
                    return staticSlot.Id;
                }
            }
            return null;
        }

        public bool HasLockedSlots()
        {
            // Requires loaded data, since Inventory is read without a HasData check.
            return Inventory.InventorySlotsById.Any(s => s.Value.Locked);
        }

        public bool IsSlotFree(Int64 slotId)
        {
            foreach (var kvp in Inventory.InventoryItemsById)
            {
                // The long slotId is compared with the nullable int through lifting; an item with
                // no SlotId never matches.
                if (kvp.Value.InventoryItemInfo.SlotId == slotId && kvp.Value.InventoryItemInfo.SlotId != null)
                {
                    return false;
                }
            }
            return true;
        }

        public UserInventorySlot GetSlot(int id)
        {
            if (!HasData)
                return null;

            UserInventorySlot result;
            // Unknown ids leave result null.
            Inventory.InventorySlotsById.TryGetValue(id, out result);
            return result;
        }

        public static UserInventorySlot GetSlot(int id, UserInventoryData inventoryData)
        {
            // Null when the inventory or its slot map is missing, or when the id is unknown.
            if (inventoryData == null || inventoryData.InventorySlotsById == null)
                return null;

            UserInventorySlot result;
            inventoryData.InventorySlotsById.TryGetValue(id, out result);
            return result;
        }

        public UserInventorySlot GetSlotByInventoryItemId(long itemId)
        {
            return GetSlotByInventoryItemId(itemId, Inventory);
        }

        public static UserInventorySlot GetSlotByInventoryItemId(long itemId, UserInventoryData inventoryData)
        {
            if (inventoryData == null)
                return null;

            // Follows item to SlotId to slot, and returns null wherever a link is missing.
            SceneObject item = GetInventoryItem(itemId, inventoryData);
            if (item == null)
                return null;

            int? slotId = item.InventoryItemInfo.SlotId;
            if (slotId == null)
                return null;

            return GetSlot((int) slotId, inventoryData);
        }

        public Resources GetLockedSlotsPrice()
        {
            Resources result = new Resources();
            // The purchase bundle is the next PurchaseStorageSlotCount slot ids right after
            // LastUnlockedSlotId, which assumes consecutive slot ids.
            int count = AppModel.Settings.Features.Inventory.PurchaseStorageSlotCount;
            int nextSlotId = LastUnlockedSlotId;

            for (int i = 0; i < count; ++i)
            {
                // The prefix increment makes the first id checked LastUnlockedSlotId + 1. Example:
                // last unlocked 6 and a count of 3 checks 7, 8 and 9. If any of them is missing or
                // already unlocked, the whole price is null.
                UserInventorySlot slot = GetSlot(++nextSlotId);

                if (slot == null || !slot.Locked)
                    return null;

                InventorySlotInfo staticSlot = StaticData.Current.InventoryData.GetSlot(slot.Id);
                // Each checked slot must exist in static data, since its Price is read directly.
                result.Add(staticSlot.Price);
            }

            return result;
        }

        public double GetPowderDustAmount(SceneObject inventoryItem)
        {
            // Dust is read from the level info one above the item's current level. Example: an
            // item at level 2 uses level 3's PowderDustAmount; with 40 dust and a tier coefficient
            // of 1.5, the result is 60.
            int nextLevel = inventoryItem.ConstructionInfo.Level + 1;

            SceneObjectType type = inventoryItem.Type;

            InventoryItemLevelInfo levelInfo = type.InventoryItemInfo.GetLevelInfo<InventoryItemLevelInfo>(nextLevel);
            double tierBonus = 1.0;

            int? tier = type.InventoryItemInfo.RequiredTier;
            // Items without a RequiredTier keep a coefficient of 1.0.
            if (tier != null)
                tierBonus = Technology.GetDustBonusCoeff(type.InventoryItemInfo.RequiredTier.Value);
            return levelInfo.PowderDustAmount * tierBonus;
        }

        public bool IsEnoughDust(double amount)
        {
            // True when the amount equals the balance exactly. Example: 100 − 100 = 0 gives true.
            return Inventory.DustAmount - amount >= 0;
        }

        public double GetAttackPowerBonus(int troopsTypeId)
        {
            // GetPowerBonus returns null when there is no data; these wrappers turn that into 0.0.
            PowerBonus bonus = GetPowerBonus(troopsTypeId);
            if (bonus == null)
                return 0.0;

            return bonus.AttackBonus;
        }

        public double GetDefensePowerBonus(int troopsTypeId)
        {
            PowerBonus bonus = GetPowerBonus(troopsTypeId);
            if (bonus == null)
                return 0.0;

            return bonus.DefenseBonus;
        }

        public PowerBonus GetPowerBonus(int troopsTypeId)
        {
            // Unlike the static group version, this returns null rather than an empty bonus when
            // data is missing.
            if (!HasData || StaticData.Current.InventoryData == null)
                return null;

            PowerBonus result = new PowerBonus();

            // Sums base and level bonuses of unsealed items that list this exact troop type.
            foreach (var item in Inventory.InventoryItemsById.Values)
            {
                if (item.InventoryItemInfo.Sealed)
                    continue;

                SceneObjectType type = item.Type;

                if (type.InventoryItemInfo.AffectedTroopsTypeIds == null || !type.InventoryItemInfo.AffectedTroopsTypeIds.Contains(troopsTypeId))
                    continue;

                // Only items in Active slots add to the bonus. Sealed items and items that do not
                // list the troop type are skipped before the slot lookup, and items with no slot
                // are skipped after it.
                UserInventorySlot slot = GetSlotByInventoryItemId(item.Id);

                if (slot == null)
                    continue;

                InventorySlotInfo staticSlot = StaticData.Current.InventoryData.GetSlot(slot.Id);

                if (staticSlot == null)
                    continue;

                if (staticSlot.Kind == InventorySlotKind.Active)
                {
                    PowerBonus bonus = GetInventoryItemPowerBonus(item);
                    result.AttackBonus += bonus.AttackBonus;
                    result.DefenseBonus += bonus.DefenseBonus;
                }
            }
            return result;
        }

        public static PowerBonus GetPowerBonusByGroup(TroopsGroupId troopsGroupId, UserInventoryData inventoryData, bool isCurrentUser)
        {
            PowerBonus result = new PowerBonus();

            // Returns a zero bonus, never null, when there is no inventory or no static inventory
            // data.
            if (inventoryData == null || StaticData.Current.InventoryData == null)
                return result;

            foreach (var item in inventoryData.InventoryItemsById.Values)
            {
                if (item.InventoryItemInfo.Sealed)
                    continue;

                if (isCurrentUser)
                {
                    // For the current user the slot comes from the user's slot map. An item
                    // without a SlotId gives a null slot here and is skipped.
                    var slot = GetSlotByInventoryItemId(item.Id, inventoryData);

                    if (slot == null)
                        continue;

                    var staticSlot = StaticData.Current.InventoryData.GetSlot(slot.Id);

                    if (staticSlot == null)
                        continue;

                    if (staticSlot.Kind != InventorySlotKind.Active)
                        continue;
                }
                else
                {
                    // This branch needs only the item's SlotId and the static list of active slot
                    // ids, not the user's slot map.
                    if (item.InventoryItemInfo.SlotId == null || !StaticData.Current.InventoryData.ActiveInventorySlotsIds.Contains((int)item.InventoryItemInfo.SlotId))
                        continue;
                }

                SceneObjectType type = item.Type;

                if (type.InventoryItemInfo.AffectedTroopsTypeIds == null)
                    continue;

                // An item is counted at most once, because of the break. Example: an item that
                // affects types 10 and 11, both in the requested group, adds its bonus once.
                foreach (int typeId in type.InventoryItemInfo.AffectedTroopsTypeIds)
                {
                    SceneObjectType info = StaticData.GetObjectType(typeId);
                    // Each listed type that resolves must have TroopsInfo, since its GroupId is
                    // read directly.
                    if (info == null || info.TroopsInfo.GroupId != troopsGroupId)
                        continue;

                    PowerBonus bonus = GetInventoryItemPowerBonus(item);
                    result.AttackBonus += bonus.AttackBonus;
                    result.DefenseBonus += bonus.DefenseBonus;
                    break;
                }
            }

            return result;
        }

        public PowerBonus GetPowerBonusByGroup(TroopsGroupId troopsGroupId)
        {
            // The current user's own inventory, so slots are resolved through the slot map.
            return GetPowerBonusByGroup(troopsGroupId, Inventory, true);
        }

        public static PowerBonus GetInventoryItemPowerBonus(SceneObject item, int? level = null)
        {
            PowerBonus result = new PowerBonus();

            // Base bonuses come from the item instance; level bonuses come from its type.
            result.AttackBonus += item.InventoryItemInfo.BaseAttackBonus;
            result.DefenseBonus += item.InventoryItemInfo.BaseDefenseBonus;

            // An explicit level overrides the item's level, for example to preview the bonus at
            // another level.
            int iterationsCount = level ?? item.Level;

            // The loop is inclusive, so entries 0 through the level are added. Example: level 2
            // adds base + LevelInfos[0] + [1] + [2]. LevelInfos must have at least level + 1
            // entries.
            for(int i = 0; i <= iterationsCount; i++)
            {
                result.AttackBonus += item.Type.InventoryItemInfo.LevelInfos[i].AttackBonus;
                result.DefenseBonus += item.Type.InventoryItemInfo.LevelInfos[i].DefenseBonus;
            }

            return result;
        }
    }
}
