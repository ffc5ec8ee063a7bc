/*
 * Backs a confirmation popup for using a black-market item. Set copies the item id and the
 * caller's use action from the state, then fills the header, description, item display, price and
 * availability from the user and static data. Use runs the action directly. BuyAndUse routes
 * through a purchase confirmation, buys one item and runs the action only on success. Both close
 * this popup at once.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Controls.MainScene;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using System;
using System.Linq;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Popups
{
    public class UseItemConfirmationContext : CloseByTimerPopupContext<UseItemConfirmationContext.State>
    {
        /// <summary>
        /// Supplied by whoever opens the popup; it performs the actual item use and also serves as
        /// the success callback of the purchase.
        /// </summary>
        private Action _useItemAction;
        private int _blackMarketItemId;

        /// <summary>
        /// Deadline closes this popup once the server time reaches it.
        /// </summary>
        public class State : IDeadlineState
        {
            public int BlackMarketItemId;
            public string Header;
            public string Description;
            public Action UseItemAction;

            public DateTime? Deadline { get; set; }
        }

        public readonly StringProperty HeaderText = new StringProperty();
        public readonly StringProperty DescriptionText = new StringProperty();
        public readonly TrophyItemRegularContext ItemContext = new TrophyItemRegularContext();
        public readonly ResourcesContext ItemPrice = new ResourcesContext();
        public readonly BoolProperty IsItemAvailable = new BoolProperty();

        public UseItemConfirmationContext()
        {
        }

        protected override void Set()
        {
            _useItemAction = CurrentState.UseItemAction;
            _blackMarketItemId = CurrentState.BlackMarketItemId;

            Resources resources;
            bool isItemAvailable;

            // Everything that needs the user, including ItemContext.Set, runs inside this using
            // scope; plain values are carried out in locals and applied afterwards.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                int itemsCount = user.BlackMarket.GetItemsCount(CurrentState.BlackMarketItemId);
                var blackMarketItem = StaticData.Current.BlackMarketData.GetType(_blackMarketItemId);
                // Only the first trophy context is shown; FirstOrDefault yields null when there is
                // none.
                var trophies = TrophiesHelper.GetTrophiesContexts(blackMarketItem, user, itemsCount).FirstOrDefault();
                resources = user.Shop.GetBlackMarketItemPrice(blackMarketItem);
                // Availability comes from HasItems, separately from the count used for the trophy
                // display.
                isItemAvailable = user.BlackMarket.HasItems(_blackMarketItemId);
                ItemContext.Set(user, trophies);
            }

            ItemPrice.Set(resources, string.Empty);
            IsItemAvailable.Set(isItemAvailable);
            HeaderText.Set(CurrentState.Header);
            DescriptionText.Set(CurrentState.Description);

        }

        public void BuyAndUse()
        {
            // The price shown in the confirmation is the one Set stored in ItemPrice.
            var state = PurchaseConfirmationContext.State.MakePurchaseConfirmation(ItemPrice.Resources,
                delegate
                {
                    new BuyBlackMarketItemCmd(_blackMarketItemId)
                        .IfOk(_useItemAction)
                        .Execute();
                });
            AppViewModel.Alerts.Open(PopupType.PurchaseConfirmationPopup, state);
            ClosePopup();
        }

        public void Use()
        {
            // No purchase happens here; the action runs as is, and then the popup closes.
            _useItemAction();
            ClosePopup();
        }

        public override void ClosePopup()
        {
            Close();
        }
    }
}
