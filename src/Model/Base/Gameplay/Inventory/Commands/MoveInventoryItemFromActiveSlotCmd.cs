using Assets.Model.Base.Gameplay.Inventory.Data;

namespace Assets.Model.Base.Gameplay.Inventory.Commands
{
    /// <summary>
    /// Takes an item out of its active slot into a storage slot.
    /// </summary>
    public class MoveInventoryItemFromActiveSlotCmd : MoveInventoryItemCmd
    {
        public MoveInventoryItemFromActiveSlotCmd(long itemId, int storageSlotId)
            : base("MoveInventoryItemFromActiveSlot", InventorySlotKind.Storage, itemId, storageSlotId)
        {
        }
    }
}
