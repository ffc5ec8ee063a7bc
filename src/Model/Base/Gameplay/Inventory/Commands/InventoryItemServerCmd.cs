/*
 * Checks an inventory-item action locally before it is sent, then puts the server's reply in place
 * of the local item. Validate looks the item up by id and rejects it if it is missing, has no
 * inventory info or is in progress, then runs the subclass's own check. Edit stores the returned
 * item, and a null reply leaves the inventory as it was.
 */
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Inventory.Commands
{
    /// <summary>
    /// An action on one inventory item whose outcome the server decides: the reply is the item's
    /// new state, which replaces the local copy.
    /// </summary>
    public abstract class InventoryItemServerCmd : UserEditCmd<long, SceneObject>
    {
        protected InventoryItemServerCmd(string method, long itemId)
        {
            Init(method, itemId);
        }

        protected override void Validate(UserReadContext user, long itemId)
        {
            var item = user.Inventory.GetInventoryItem(itemId);
            if (item == null || item.InventoryItemInfo == null)
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Inventory item not found");
            if (item.InProgress)
                throw new ClientLogicException(ErrorCode.Inventory_InventoryItemIsInProgress, "Inventory item is in progress");
            // The subclass check runs only after these checks pass, so it can use item and its
            // inventory info without null checks.
            Validate(user, item);
        }

        protected abstract void Validate(UserReadContext user, SceneObject item);

        protected override void Edit(UserEditContext user, long itemId, SceneObject output)
        {
            if (output != null)
                user.Inventory.SetItem(output);
        }
    }
}
