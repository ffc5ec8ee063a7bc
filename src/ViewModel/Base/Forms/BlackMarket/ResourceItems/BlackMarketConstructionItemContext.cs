/*
 * Sells construction blocks, with a slider to choose how many to buy. Set clears the chosen
 * quantity and prepares the slider from the base price. Slider moves recompute the shown gold
 * price, and Refresh reads the user's current block count. Buying confirms the scaled cost first,
 * then sends the command with the chosen count. On success it marks the context dirty and resets
 * the slider.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems
{
    public class BlackMarketConstructionItemContext : BlackMarketItemBaseContext
    {
        /// <summary>
        /// Zero means nothing has been chosen yet; both the price display and the purchase treat
        /// any value of zero or below as 1.
        /// </summary>
        protected int _selectedAmount;

        #region Связанные данные
        public readonly SliderControlContext Slider = new SliderControlContext();
        public readonly StringProperty ResourceKitTitle = new StringProperty();
        public readonly BoolProperty SliderVisibility = new BoolProperty();
        #endregion

        public override void Set(BlackMarketItemBaseContext.Parameters value)
        {
            base.Set(value);
            // Resets the choice so a quantity chosen for a previously set item does not carry
            // over.
            _selectedAmount = 0;

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                Slider.Set(user, BaseItemPrice, SliderSelectableType.ConstructionBlock);
                // With one block or fewer available to buy there is nothing to choose, so the
                // slider is hidden; it is also hidden for an owned item.
                SliderVisibility.Set(StaticData.Current.GetAvailableForBuyingConstructionBlocksQuantity(user) > 1 && !IsOwnItem);
            }
        }

        protected override void Subscribe(UserReadContext user)
        {
            Slider.OnSelectedValueChanged += OnSelectionChanged;
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
        }

        protected virtual void SetParameters(UserReadContext user)
        {
            ResourceKitTitle.Set(BaseItem.Name);

            // Without construction-point data the method stops after setting the title, leaving
            // storage and slider visibility as they were.
            if (BaseItem.ConstructionPointsData == null)
                return;

            StorageVisibility.Set(user.Invitation.ConstructionBlocks > 0 && !IsOwnItem);
            // The slider is shown only if the user can afford at least two units (base price
            // scaled by 2) and more than one block is available.
            SliderVisibility.Set(MiniBankHelper.CheckIfEnoungResources(user, Resources.Scale(BaseItemPrice, 2)) && StaticData.Current.GetAvailableForBuyingConstructionBlocksQuantity(user) > 1);
        }

        protected override void Refresh(UserReadContext user)
        {
            SetAmount(user.Invitation.ConstructionBlocks);
            SetParameters(user);
        }

        private void OnSelectionChanged(int itemsAmount)
        {
            // A slider value of 0 is shown and charged as 1. The displayed price is the gold part
            // of the base price scaled by the chosen amount.
            _selectedAmount = ((itemsAmount > 0) ? itemsAmount : 1);
            ItemPrice.Price.Set((int)Resources.Scale(BaseItemPrice, _selectedAmount).GoldMoney);
        }

        protected override void BuyItem()
        {
            if (BaseItem == null)
            {
                return;
            }

            // Clamped again because _selectedAmount is still 0 from Set if the slider was never
            // moved.
            var count = ((_selectedAmount > 0) ? _selectedAmount : 1);
            // The lambda captures count, so the purchase uses the quantity fixed at this click
            // even if the slider moves while the popup is open.
            AppViewModel.Alerts.Open(PopupType.PurchaseConfirmationPopup, PurchaseConfirmationContext.State.MakePurchaseConfirmation(Resources.Scale(BaseItemPrice, count), () => Buy(count)));
        }

        private void Buy(int count)
        {
            // Unlike the slot-key item, the dirty mark and slider reset happen only when the
            // command reports success. The slider is reset from a fresh read of the user.
            new BuyBlackMarketItemCmd(BaseItem.Id, true, count)
                    .IfOk(cmd =>
                    {
                        MarkAsDirty();
                        using (var user = AppModel.ReadUser())
                        {
                            Slider.Reset(user);
                        }
                    })
                    .Execute();
        }

        protected override void UseItem()
        {
            // Activation sends only the item id, with no quantity.
            new ActivateBlackMarketItemCmd(BaseItem.Id).Execute();
        }
    }
}
