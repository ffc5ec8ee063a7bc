/*
 * Holds the user's inventory as serialized game data, with the slot, sealed-chest and static slot
 * records it refers to. Update takes every field from a fresh copy and raises the
 * inventory-changed event. CalcHash folds the scalar fields and the item and slot collections into
 * one int.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Inventory.Data
{
    /// <summary>
    /// The user's inventory: items by id, slots by id, what sealed chests hold, and the dust.
    /// </summary>
    public class UserInventoryData : IUpdatable<UserInventoryData>
    {
        [Json("i")] public Dictionary<long, SceneObject> InventoryItemsById;
        [Json("s")] public Dictionary<int, UserInventorySlot> InventorySlotsById;
        [Json("c")] public Dictionary<long, SealedInventoryItemData> SealedItemDataById;
        /// <summary>
        /// The id of the slot unlocked most recently.
        /// </summary>
        [Json("l")] public int LastUnlockedSlotId;
        [Json("d")] public double DustAmount;
        [Json("gt")] public int GivenItemCountToday;
        [Json("g")] public int GivenItemCount;
        [Json("n")] public long NextInventoryItemId;
        [Json("lt")] public DateTime LastGivenItemTime;

        public void Update(UserEditContext user, UserInventoryData other)
        {
            // The dictionaries are taken by reference, so this object shares them with the other
            // copy from here on.
            InventoryItemsById = other.InventoryItemsById;
            InventorySlotsById = other.InventorySlotsById;
            SealedItemDataById = other.SealedItemDataById;
            LastUnlockedSlotId = other.LastUnlockedSlotId;
            DustAmount = other.DustAmount;
            GivenItemCountToday = other.GivenItemCountToday;
            GivenItemCount = other.GivenItemCount;
            NextInventoryItemId = other.NextInventoryItemId;
            LastGivenItemTime = other.LastGivenItemTime;
            user.Inventory.OnInventoryChanged.Enqueue();
        }

        public int CalcHash()
        {
            // Each step multiplies by 397 and XORs in the next field: with LastUnlockedSlotId 2,
            // the next step gives 794 XOR the dust hash.
            int hash = LastUnlockedSlotId;
            hash = hash * 397 ^ DustAmount.GetHashCode();
            hash = hash * 397 ^ GivenItemCountToday;
            hash = hash * 397 ^ GivenItemCount;
            hash = hash * 397 ^ NextInventoryItemId.GetHashCode();
            hash = hash * 397 ^ LastGivenItemTime.GetHashCode();
            // A null dictionary adds 0 in place of its hash.
            hash = hash * 397 ^ (InventoryItemsById != null ? UpdatableUtils.CalcHash(InventoryItemsById.Values) : 0);
            // Only each slot's key and its Locked flag enter the hash.
            hash = hash * 397 ^ (InventorySlotsById != null ? UpdatableUtils.CalcHash(InventorySlotsById, kvp => kvp.Key * 397 ^ kvp.Value.Locked.GetHashCode()) : 0);
            return hash;
        }
    }

    public class UserInventorySlot
    {
        [Json("i")] public int Id;
        [Json("l")] public bool Locked;
    }

    /// <summary>
    /// What a sealed chest turns into when opened.
    /// </summary>
    public class SealedInventoryItemData
    {
        [Json("r")] public InventoryItemRareness Rareness;
        [Json("g")] public List<int> AffectedTroopsGroups;
    }

    /// <summary>
    /// A slot of the inventory as the static data defines it.
    /// </summary>
    public class InventorySlotInfo
    {
        [Json("i")] public int Id;
        [Json("k")] public InventorySlotKind Kind;
        [Json("p")] public Resources Price;
        /// <summary>
        /// Null or empty means the slot takes items of any group, as MoveInventoryItemCmd.Validate
        /// reads it.
        /// </summary>
        [Json("g")] public List<InventoryItemGroup> InventoryItemGroups;

        /// <summary>
        /// True only for active slots; storage and temporary storage give false.
        /// </summary>
        public bool IsActive()
        {
            return Kind == InventorySlotKind.Active;
        }
    }

    /// <summary>
    /// Carries no Json keys, unlike the serialized classes beside it.
    /// </summary>
    public class PowerBonus
    {
        public double AttackBonus;
        public double DefenseBonus;
    }
}
