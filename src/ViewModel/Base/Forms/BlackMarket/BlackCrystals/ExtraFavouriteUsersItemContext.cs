/*
 * Shows one extra-favourite-users boost offer and buys it. Set stores the boost type and callback
 * and fills the global limit from static known-users data, the type's black-crystal price and its
 * boost value. OnBuy hands a buy command for the stored type id to MiniBankHelper.ValidatePurchase
 * as the OK callback; after that command succeeds, the stored callback runs.
 */
using System;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;

namespace Assets.ViewModel.Base.Forms.BlackMarket.BlackCrystals
{
    public class ExtraFavouriteUsersItemContext : SimpleContext, ISettableContext<ExtraFavouriteUsersItemContext.State>
    {
        private ExtraFavoriteUsersBoostType _extraFavouriteUsersType;
        private Action _callback;

        public readonly IntProperty MaxExtraFavoriteUsersLimit = new IntProperty();
        public readonly IntProperty BoostValue = new IntProperty();
        public readonly BlackMarketItemPriceContext ItemPrice = new BlackMarketItemPriceContext();
         
        public void Set(State state)
        {
            _extraFavouriteUsersType = state.BoostType;
            // The limit comes from static data, so every item in the list shows the same value.
            MaxExtraFavoriteUsersLimit.Set(StaticData.Current.KnownUsersData.MaxExtraFavoriteUsersLimit);
            ItemPrice.Set(Resources.FromBlackCrystals(_extraFavouriteUsersType.Price.BlackCrystals), false);
            _callback = state.Callback;
            BoostValue.Set(state.BoostType.BoostValue);
        }

        public void OnBuy()
        {
            var buyCmd = new BuyExtraFavoriteUsersCmd(_extraFavouriteUsersType.TypeId);
            // IfOk fires the callback only after a successful buy; the null check lets a State
            // without a callback still buy.
            Action buyAction = buyCmd.IfOk(cmd =>
            {
                if (_callback != null)
                {
                    _callback();
                }
            }).Execute;

            // Math.Abs makes the amount handed to the purchase check non-negative whatever sign
            // ItemPrice.Price has.
            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params { Price = Resources.FromType(ResourceTypeId.BlackCrystals, Math.Abs(ItemPrice.Price)), OnOkCallback = buyAction });
        }

        /// <summary>
        /// Filled by the parent tab: BoostType selects the offer, Callback is run after a
        /// successful purchase.
        /// </summary>
        public class State
        {
            public ExtraFavoriteUsersBoostType BoostType;
            public Action Callback;
        }
    }
}
