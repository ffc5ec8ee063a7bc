/*
 * Shows a gem chest item with its stock count, name, gem count and gem level range, and sends buy
 * and use commands for it. Subscribe listens to ItemsChanged. Refresh reads the count by the
 * item's id, and SetParameters fills the gem fields only when the item carries chest data.
 * Purchases go through a confirmation popup; using activates one stored unit.
 */
using System;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.BlackMarket.MiscItems
{
    /// <summary>
    /// Gem chest, e.g. a mission reward: it shows how many gems of which levels it holds.
    /// </summary>
    public class BlackMarketChestItemContext : BlackMarketItemBaseContext
    {
        /// <summary>
        /// Number of gems the chest holds.
        /// </summary>
        public readonly IntProperty GemCount = new IntProperty();
        /// <summary>
        /// Level range as "from-to": levels 1 to 4 give "1-4".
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
            // Without chest data, GemCount and GemLevels keep their previous values.
            if (BaseItem.ChestData == null)
                return;
            GemCount.Set(BaseItem.ChestData.GemCount);
            GemLevels.Set(string.Format("{0}-{1}", BaseItem.ChestData.GemLevelFrom, BaseItem.ChestData.GemLevelTo));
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
            // Buys one unit by BaseItem.Id and activates it too when the flag is true.
            new BuyBlackMarketItemCmd(BaseItem.Id, activate, 1).IfOk(cmd => MarkAsDirty()).Execute();
        }
    }
}
