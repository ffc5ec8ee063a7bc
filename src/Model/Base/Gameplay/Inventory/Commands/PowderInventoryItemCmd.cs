using Assets.Model.Common.Errors;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;

namespace Assets.Model.Base.Gameplay.Inventory.Commands
{
    /// <summary>
    /// Starts grinding an item into dust; one item is ground at a time.
    /// </summary>
    public class PowderInventoryItemCmd : InventoryItemServerCmd
    {
        public PowderInventoryItemCmd(long itemId)
            : base("PowderInventoryItem", itemId)
        {
        }

        protected override void Validate(UserReadContext user, SceneObject item)
        {
            if (user.Inventory.GetPowderingInventoryItem() != null)
                throw new ClientLogicException(ErrorCode.Inventory_InventoryItemIsInProgress, "Another inventory item is being powdered");
        }
    }
}
