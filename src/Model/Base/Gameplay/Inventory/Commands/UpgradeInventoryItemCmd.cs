using Assets.Model.Common.Errors;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.Model.Base.Gameplay.Inventory.Commands
{
    /// <summary>
    /// Starts upgrading an item for dust; one item is upgraded at a time. The dust is taken at
    /// once and given back by Undo.
    /// </summary>
    public class UpgradeInventoryItemCmd : InventoryItemServerCmd
    {
        private double _dustPrice;

        public UpgradeInventoryItemCmd(long itemId)
            : base("UpgradeInventoryItem", itemId)
        {
        }

        /// <summary>The price is read from level info at item.Level + 2, as the upgrade popup shows it.</summary>
        private static double GetDustPrice(SceneObject item)
        {
            return item.Type.SaleableInfo.GetLevelInfo<SaleableLevelInfo>(item.Level + 2).DustPrice;
        }

        protected override void Validate(UserReadContext user, SceneObject item)
        {
            if (user.Inventory.GetUpgradingInventoryItem() != null)
                throw new ClientLogicException(ErrorCode.Inventory_InventoryItemIsInProgress, "Another inventory item is being upgraded");
            if (user.Inventory.DustAmount < GetDustPrice(item))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough dust");
        }

        protected override void PreEdit(UserEditContext user, long itemId)
        {
            _dustPrice = GetDustPrice(user.Inventory.GetInventoryItem(itemId));
            user.Inventory.AddDust(-_dustPrice);
        }

        protected override void Undo(UserEditContext user, long itemId)
        {
            user.Inventory.AddDust(_dustPrice);
        }
    }
}
