/*
 * Exchanges the slots of two inventory items of the same group. Validate requires both items with
 * their inventory info, neither in progress, and equal groups. PreEdit and Undo both call Swap,
 * because exchanging the two slots a second time restores the first state.
 */
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Inventory.Commands
{
    /// <summary>
    /// Exchanges the slots of two items, such as an active item and a stored one of its group.
    /// </summary>
    public class SwapInventoryItemsCmd : UserEditCmd<SwapInventoryItemsCmd.Input, Void>
    {
        public class Input
        {
            // The keys are this build's choice (no copy holds them).
            [Json("f")] public long FirstItemId;
            [Json("s")] public long SecondItemId;
        }

        /// <summary>
        /// The ids arrive as int and widen to the long fields of Input.
        /// </summary>
        public SwapInventoryItemsCmd(int firstItemId, int secondItemId)
        {
            Init("SwapInventoryItems", new Input { FirstItemId = firstItemId, SecondItemId = secondItemId });
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            var first = user.Inventory.GetInventoryItem(input.FirstItemId);
            var second = user.Inventory.GetInventoryItem(input.SecondItemId);
            // Swap reads InventoryItemInfo on both items without checks, so its absence is refused
            // here.
            if (first == null || second == null || first.InventoryItemInfo == null || second.InventoryItemInfo == null)
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Inventory item not found");
            if (first.InProgress || second.InProgress)
                throw new ClientLogicException(ErrorCode.Inventory_InventoryItemIsInProgress, "Inventory item is in progress");
            // The groups come from each item's type, not from the item itself.
            if (first.Type.InventoryItemInfo.Group != second.Type.InventoryItemInfo.Group)
                throw new ClientLogicException("Inventory items of different groups cannot be swapped");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            Swap(user, input);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            Swap(user, input);
        }

        private static void Swap(UserEditContext user, Input input)
        {
            var first = user.Inventory.GetInventoryItem(input.FirstItemId).InventoryItemInfo;
            var second = user.Inventory.GetInventoryItem(input.SecondItemId).InventoryItemInfo;
            // With the first item in slot 3 and the second in 7, the first ends in 7 and the
            // second in 3; a null SlotId moves across the same way.
            var slotId = first.SlotId;
            first.SlotId = second.SlotId;
            second.SlotId = slotId;
            user.Inventory.OnInventoryChanged.Enqueue();
        }
    }
}
