/*
 * Asks the server to open a sealed inventory item, refusing locally any item whose Sealed flag is
 * off.
 */
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;

namespace Assets.Model.Base.Gameplay.Inventory.Commands
{
    /// <summary>
    /// Opens a sealed chest; the server rolls what it holds.
    /// </summary>
    public class UnsealInventoryItemCmd : InventoryItemServerCmd
    {
        public UnsealInventoryItemCmd(long itemId)
            : base("UnsealInventoryItem", itemId)
        {
        }

        protected override void Validate(UserReadContext user, SceneObject item)
        {
            // Only the item's own flag is checked here; what the chest holds is rolled by the
            // server.
            if (!item.InventoryItemInfo.Sealed)
                throw new ClientLogicException("Inventory item is not sealed");
        }
    }
}
