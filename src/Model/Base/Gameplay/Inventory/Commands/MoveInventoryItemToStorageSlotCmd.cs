using Assets.Model.Base.Gameplay.Inventory.Data;

namespace Assets.Model.Base.Gameplay.Inventory.Commands
{
    /// <summary>
    /// Keeps an item from temporary storage in a storage slot.
    /// </summary>
    public class MoveInventoryItemToStorageSlotCmd : MoveInventoryItemCmd
    {
        public MoveInventoryItemToStorageSlotCmd(long itemId, int storageSlotId)
            : base("MoveInventoryItemToStorageSlot", InventorySlotKind.Storage, itemId, storageSlotId)
        {
        }
    }
}
