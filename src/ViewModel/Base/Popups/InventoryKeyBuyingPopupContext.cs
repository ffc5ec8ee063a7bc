using Assets.Model;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Base.Popups
{
    /// <summary>
    /// Offers to buy the key that opens an inventory chest: the key's name and price, and a buy
    /// button that goes through the mini bank check before the purchase command.
    /// </summary>
    public class InventoryKeyBuyingPopupContext : PopupContext<InventoryKeyBuyingPopupContext.State>
    {
        public class State
        {
            /// <summary>
            /// The black market item id of the key.
            /// </summary>
            public int TypeId;
        }

        public readonly StringProperty Name = new StringProperty();
        public readonly ResourcesContext Resources = new ResourcesContext();

        protected override void Set()
        {
            var key = StaticData.Current.BlackMarketData.GetType(CurrentState.TypeId);
            if (key == null)
                return;

            using (var user = AppModel.ReadUser())
            {
                Resources.Set(user.Shop.GetBlackMarketItemPrice(key), string.Empty, null, user);
            }

            Name.Set((string)key.Name);
        }

        public void OnBuy()
        {
            var typeId = CurrentState.TypeId;
            ClosePopup();
            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
            {
                Price = Resources.Resources,
                OnOkCallback = () => new BuyBlackMarketItemCmd(typeId, false, 1).Execute()
            });
        }
    }
}
