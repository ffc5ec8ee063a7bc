/*
 * Shows a gem chest or gem removal item of the black market, with its stock count, name and the
 * gem level range it covers, and sends buy and use commands for it. Subscribe listens to
 * ItemsChanged. Refresh reads the count by the item's id and then SetParameters picks the range
 * from the chest data, or from the removal data when there is no chest data. Purchases go through
 * a confirmation popup, and using activates one stored unit.
 */
using System;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.BlackMarket.GemChestRemoval
{
    /// <summary>
    /// Gem chest or gem removal item: it shows the gem levels it applies to.
    /// </summary>
    public class BlackMarketGemChestRemovalItemContext : BlackMarketItemBaseContext
    {
        /// <summary>
        /// True when the item carries chest data.
        /// </summary>
        public readonly BoolProperty IsChest = new BoolProperty();
        /// <summary>
        /// Level range as "from-to", e.g. levels 3 to 5 give "3-5".
        /// </summary>
        public readonly StringProperty GemLevels = new StringProperty();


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
            IsChest.Set(BaseItem.ChestData != null);
            // Chest data wins when both are present. With neither, GemLevels keeps its previous
            // text.
            if (BaseItem.ChestData != null)
                GemLevels.Set(string.Format("{0}-{1}", BaseItem.ChestData.GemLevelFrom, BaseItem.ChestData.GemLevelTo));
            else if (BaseItem.GemRemovalData != null)
                GemLevels.Set(string.Format("{0}-{1}", BaseItem.GemRemovalData.GemLevelFrom, BaseItem.GemRemovalData.GemLevelTo));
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
            // Activates one unit by ItemId; the IfOk callback marks the context dirty.
            new ActivateBlackMarketItemCmd(ItemId, 1).IfOk(cmd => MarkAsDirty()).Execute();
        }

        private void Buy(bool activate)
        {
            // Buys one unit by BaseItem.Id, activating it at once when the flag is true.
            new BuyBlackMarketItemCmd(BaseItem.Id, activate, 1).IfOk(cmd => MarkAsDirty()).Execute();
        }
    }
}
