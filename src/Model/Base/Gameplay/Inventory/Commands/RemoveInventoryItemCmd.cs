/*
 * Throws an item out of the user's inventory locally. Validate refuses a missing or in-progress
 * item, PreEdit takes it out and keeps the removed object, and Undo puts that same object back
 * under its id.
 */
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Inventory.Commands
{
    /// <summary>
    /// Throws an item away; Undo puts it back.
    /// </summary>
    public class RemoveInventoryItemCmd : UserEditCmd<long, Void>
    {
        /// <summary>
        /// The object RemoveItem returned; Undo hands it to SetItem, which stores it under its own
        /// Id.
        /// </summary>
        private SceneObject _removed;

        public RemoveInventoryItemCmd(long itemId)
        {
            Init("RemoveInventoryItem", itemId);
        }

        protected override void Validate(UserReadContext user, long itemId)
        {
            var item = user.Inventory.GetInventoryItem(itemId);
            if (item == null)
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Inventory item not found");
            if (item.InProgress)
                throw new ClientLogicException(ErrorCode.Inventory_InventoryItemIsInProgress, "Inventory item is in progress");
        }

        protected override void PreEdit(UserEditContext user, long itemId)
        {
            _removed = user.Inventory.RemoveItem(itemId);
        }

        protected override void Undo(UserEditContext user, long itemId)
        {
            user.Inventory.SetItem(_removed);
        }
    }
}
