using Assets.Model.Base.Gameplay.Inventory.Data;

namespace Assets.Model.Base.Gameplay.Inventory.Commands
{
    /// <summary>
    /// Puts an item into an active slot, where its bonuses apply.
    /// </summary>
    public class MoveInventoryItemToActiveSlotCmd : MoveInventoryItemCmd
    {
        public MoveInventoryItemToActiveSlotCmd(long itemId, int slotId)
            : base("MoveInventoryItemToActiveSlot", InventorySlotKind.Active, itemId, slotId)
        {
        }
    }
}
