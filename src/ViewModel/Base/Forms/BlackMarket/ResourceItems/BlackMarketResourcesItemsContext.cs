/*
 * Shows a resource kit with its stock count, name, resource type and title, and sends buy and use
 * commands for it. Subscribe listens to ItemsChanged. Refresh reads the count by the item's id,
 * and SetParameters derives the type from the kit's resources and builds the title from that same
 * type. Purchases go through a confirmation popup, and using activates one stored unit.
 */
using System;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems
{
    /// <summary>
    /// Resource kit (money, uranium or titanite) that adds its resources when used.
    /// </summary>
    public class BlackMarketResourcesItemsContext : BlackMarketItemBaseContext
    {
        /// <summary>
        /// Built by the helper for the type held in ResourceType.
        /// </summary>
        public readonly StringProperty Title = new StringProperty();
        public readonly IntProperty ResourceType = new IntProperty();


        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            SetAmount(user.BlackMarket.GetItemsCount(BaseItem.Id));
            SetParameters(user);
        }

        /// <summary>
        /// HasInStock is read after SetAmount has stored the count.
        /// </summary>
        protected virtual void SetParameters(UserReadContext user)
        {
            Name.Set(BaseItem.Name);
            StorageUseButtonVisibility.Set(HasInStock);
            // Without resources data, ResourceType and Title keep their previous values.
            if (BaseItem.ResourcesData == null)
                return;
            // The type is computed once and used for both ResourceType and the title, so the two
            // always agree.
            var type = BlackMarketItemHelper.GetResourceTypeId(BaseItem.ResourcesData.Resources);
            ResourceType.Set((int)type);
            Title.Set(BlackMarketItemHelper.GetResourceKitTitle(BaseItem, type));
        }

        protected override void BuyItem()
        {
            // Buy(false) runs only when the popup calls it back.
            OpenBuyingConfirmationPopup(() => Buy(false));
        }

        protected override void BuyAndUseItem()
        {
            OpenBuyingConfirmationPopup(() => Buy(true));
        }

        protected override void UseItem()
        {
            // Activates one unit by ItemId; the IfOk callback marks the context dirty.
            new ActivateBlackMarketItemCmd(ItemId, 1).IfOk(cmd => MarkAsDirty()).Execute();
        }

        private void Buy(bool activate)
        {
            // Buys one unit by BaseItem.Id and activates it at once when the flag is true.
            new BuyBlackMarketItemCmd(BaseItem.Id, activate, 1).IfOk(cmd => MarkAsDirty()).Execute();
        }
    }
}
