using Assets.Model.Base.Gameplay.Technologies;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Inventory
{
    public class InventoryWrapper : InventoryWrapperReadOnly
    {
        public InventoryWrapper(User user, TechnologyWrapper technology)
            : base(user, technology)
        {
        }

        /// <summary>Adds dust, or takes it with a negative amount.</summary>
        public void AddDust(double amount)
        {
            Inventory.DustAmount += amount;
            OnInventoryChanged.Enqueue();
        }

        /// <summary>Puts the item under its id, replacing the copy held before.</summary>
        public void SetItem(SceneObject item)
        {
            Inventory.InventoryItemsById[item.Id] = item;
            OnInventoryChanged.Enqueue();
        }

        /// <summary>Takes the item out of the inventory; null when there is none with this id.</summary>
        public SceneObject RemoveItem(long itemId)
        {
            var item = GetInventoryItem(itemId);
            if (item != null)
            {
                Inventory.InventoryItemsById.Remove(itemId);
                OnInventoryChanged.Enqueue();
            }
            return item;
        }
    }
}
