/*
 * Shows the black market item that hides troops automatically, with its stock count, name and
 * effect duration, and sends buy and use commands for it. Subscribe listens to ItemsChanged, and
 * Refresh reads the count by the item's id before SetParameters fills the text. Purchases wait for
 * the confirmation popup, while using activates one stored unit at once.
 */
using System;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.ViewModel.Base.Forms.BlackMarket.ForArmy
{
    /// <summary>
    /// Item that hides the troops in the bunker automatically for the time it lasts.
    /// </summary>
    public class BlackMarketAutoHideItemContext : BlackMarketItemBaseContext
    {
        /// <summary>
        /// Taken from the effect data's duration in seconds.
        /// </summary>
        public readonly StringProperty Duration = new StringProperty();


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
        /// HasInStock is read after SetAmount has stored the count from Refresh.
        /// </summary>
        protected virtual void SetParameters(UserReadContext user)
        {
            Name.Set(BaseItem.Name);
            StorageUseButtonVisibility.Set(HasInStock);
            // An effect of 86400 seconds becomes a one-day span, formatted in the full mode.
            Duration.Set(FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(BaseItem.EffectData.TimeSeconds), DateFormatModes.Full));
        }

        protected override void BuyItem()
        {
            // Buy(false) runs only as the popup's callback.
            OpenBuyingConfirmationPopup(() => Buy(false));
        }

        protected override void BuyAndUseItem()
        {
            OpenBuyingConfirmationPopup(() => Buy(true));
        }

        protected override void UseItem()
        {
            // One unit is activated by ItemId, and the IfOk callback marks the context dirty.
            new ActivateBlackMarketItemCmd(ItemId, 1).IfOk(cmd => MarkAsDirty()).Execute();
        }

        private void Buy(bool activate)
        {
            // One unit is bought by BaseItem.Id; activate is true when the call comes from
            // BuyAndUseItem.
            new BuyBlackMarketItemCmd(BaseItem.Id, activate, 1).IfOk(cmd => MarkAsDirty()).Execute();
        }
    }
}
