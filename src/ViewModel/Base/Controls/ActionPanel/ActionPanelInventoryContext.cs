/*
 * Shows in the action panel the inventory item currently being upgraded or powdered, chosen by the
 * InventoryType given at construction. It fills the hooks of ActionPanelBaseHeroContext.
 * GetCurrentItem selects the item, GetItem and GetBoostCost read its construction info and instant
 * boost price, and SetProperty fills id, name, rareness and level. ExecuteBoostCmd and
 * GetBoostContex supply the two boost actions for that item. Updates are triggered by inventory
 * changes and by normalized ticks.
 */
using System.Globalization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Inventory;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Base.Forms.UserInfo;
using Assets.ViewModel.Forms.UserInfo;

namespace Assets.ViewModel.Base.Controls.ActionPanel
{
	public class ActionPanelInventoryContext : ActionPanelBaseHeroContext<SceneObject>
	{
        /// <summary>
        /// Fixed for the lifetime of the context. It decides which inventory slot is tracked.
        /// </summary>
        private readonly InventoryType _inventoryType;

		public readonly IntProperty Rareness = new IntProperty();

	    public ActionPanelInventoryContext(InventoryType type)
	    {
	        _inventoryType = type;
	    }
        
        protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Inventory.OnInventoryChanged);
            Subscriber.EnableOnNormalized();
		}

        protected override UserRef<SceneObject> GetCurrentItem(UserReadContext user)
        {
            switch (_inventoryType)
            {
                case InventoryType.Upgrading:
                    return new UserRef<SceneObject>(user, user.Inventory.GetUpgradingInventoryItem());
                case InventoryType.Powdering:
                    return new UserRef<SceneObject>(user, user.Inventory.GetPowderingInventoryItem());
            }
            // Any InventoryType other than Upgrading or Powdering yields the default UserRef.
            return default(UserRef<SceneObject>);
        }

        protected override ConstructionObjInfo GetItem(UserReadContext user)
		{
            var so = CurrentItem.Get(user);
		    // Null when the reference does not resolve, meaning no item is in progress.
		    return so == null ? null : so.ConstructionInfo;
		}

        protected override Resources GetBoostCost(UserReadContext user)
        {
            return user.Shop.GetInstantObjectBoostPrice(CurrentItem.Get(user));
        }

        public override void OpenForm()
        {
            AppViewModel.Forms.Open(FormType.CurrentUserInfoForm, 
                new UserInfoContext.State(UserInfoContext.Tab.Inventory));
        }

        protected override void ExecuteBoostCmd()
        {
            new BuyInventoryBoostCmd(CurrentItem).Execute();
        }

        protected override BoostContext.State GetBoostContex()
        {
            return new BoostContext.State(CurrentItem);
        }

        protected override void SetProperty(UserReadContext user)
        {
            var so = CurrentItem.Get(user);
            InventoryItem.Set(so.TypeId);
            Name.Set(so.Type.Name.Value);
            Rareness.Set((int)so.Type.InventoryItemInfo.Rareness);
            // A level of 0 is shown as an empty string. Other levels use invariant digits, so 3
            // shows as "3".
            Level.Set(so.Level != default(int) ? so.Level.ToString(CultureInfo.InvariantCulture) : string.Empty);
        }
    }
}
