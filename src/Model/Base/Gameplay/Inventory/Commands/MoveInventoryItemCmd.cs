/*
 * Base of the commands that move one inventory item into a slot of a fixed kind. Validate checks
 * the item and the target slot against the user's state and the static slot data. PreEdit then
 * writes the new SlotId on the item and keeps the previous one. Undo writes that kept value back,
 * so it relies on PreEdit having run on the same instance.
 */
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Inventory.Commands
{
    /// <summary>
    /// Puts an inventory item into another slot of the kind the move names. The slot must be
    /// unlocked, empty and take the item's group; the old slot is kept for Undo.
    /// </summary>
    public abstract class MoveInventoryItemCmd : UserEditCmd<MoveInventoryItemCmd.Input, Void>
    {
        public class Input
        {
            // The keys are this build's choice (no copy holds them).
            [Json("i")] public long ItemId;
            [Json("s")] public int SlotId;
        }

        /// <summary>
        /// Set by each subclass; a slot id whose static kind differs, such as a storage slot given
        /// to the active-slot move, is refused as not found.
        /// </summary>
        private readonly InventorySlotKind _slotKind;
        /// <summary>
        /// Nullable like InventoryItemInfo.SlotId; an item that had no slot gets null back on Undo.
        /// </summary>
        private int? _oldSlotId;

        protected MoveInventoryItemCmd(string method, InventorySlotKind slotKind, long itemId, int slotId)
        {
            _slotKind = slotKind;
            Init(method, new Input { ItemId = itemId, SlotId = slotId });
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            var item = user.Inventory.GetInventoryItem(input.ItemId);
            if (item == null || item.InventoryItemInfo == null)
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Inventory item not found");
            if (item.InProgress)
                throw new ClientLogicException(ErrorCode.Inventory_InventoryItemIsInProgress, "Inventory item is in progress");

            // The static info gives the kind and accepted groups, the user's slot gives the lock,
            // so a missing record on either side or a wrong kind fails the same way.
            var slotInfo = StaticData.Current.InventoryData.GetSlot(input.SlotId);
            var slot = user.Inventory.GetSlot(input.SlotId);
            if (slotInfo == null || slot == null || slotInfo.Kind != _slotKind)
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Inventory slot not found");
            if (slot.Locked)
                throw new ClientLogicException("Inventory slot is locked");
            // Only an empty slot is accepted; exchanging two placed items is what
            // SwapInventoryItemsCmd does.
            if (!user.Inventory.IsSlotFree(input.SlotId))
                throw new ClientLogicException("Inventory slot is taken");
            // A null or empty group list lets the slot take any item; only a non-empty list
            // restricts it.
            if (slotInfo.InventoryItemGroups != null && slotInfo.InventoryItemGroups.Count > 0
                && !slotInfo.InventoryItemGroups.Contains(item.Type.InventoryItemInfo.Group))
                throw new ClientLogicException("Inventory slot does not take this item");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            // No null checks here, since Validate has already required the item and its inventory
            // info.
            var info = user.Inventory.GetInventoryItem(input.ItemId).InventoryItemInfo;
            _oldSlotId = info.SlotId;
            info.SlotId = input.SlotId;
            user.Inventory.OnInventoryChanged.Enqueue();
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            user.Inventory.GetInventoryItem(input.ItemId).InventoryItemInfo.SlotId = _oldSlotId;
            user.Inventory.OnInventoryChanged.Enqueue();
        }
    }
}
