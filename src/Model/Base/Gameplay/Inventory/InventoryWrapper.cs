using Assets.Model.Base.Gameplay.Technologies;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Inventory
{
    public class InventoryWrapper : InventoryWrapperReadOnly
    {
        public InventoryWrapper(User user, TechnologyWrapper technology)
            : base(user, technology)
        {
        }
    }
}
