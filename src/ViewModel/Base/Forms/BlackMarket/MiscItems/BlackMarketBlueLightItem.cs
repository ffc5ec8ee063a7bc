/*
 * Shows the blue light item with its stock count and name and sends buy and use commands for it.
 * The inventory key and daily reset items reuse it unchanged. Subscribe listens to ItemsChanged,
 * and Refresh reads the count by the item's id before SetParameters sets the name and the storage
 * button.
 */
using System;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.BlackMarket.MiscItems
{
    /// <summary>
    /// Blue light bonus item: bought, or used from storage.
    /// </summary>
    public class BlackMarketBlueLightItem : BlackMarketItemBaseContext
    {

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
        /// HasInStock is read after SetAmount has run in Refresh.
        /// </summary>
        protected virtual void SetParameters(UserReadContext user)
        {
            Name.Set(BaseItem.Name);
            StorageUseButtonVisibility.Set(HasInStock);
        }

        protected override void BuyItem()
        {
            // The purchase is sent only from the confirmation popup's callback.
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
            // Buys one unit by BaseItem.Id; true, from BuyAndUseItem, also activates it.
            new BuyBlackMarketItemCmd(BaseItem.Id, activate, 1).IfOk(cmd => MarkAsDirty()).Execute();
        }
    }
}
