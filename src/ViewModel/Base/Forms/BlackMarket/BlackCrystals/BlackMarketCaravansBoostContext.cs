/*
 * Shows one caravan-capacity boost offer and buys it. Set stores the boost type and callback and
 * copies the type's black-crystal price and boost value into the bound properties. OnBuy builds a
 * buy command for the stored type id and hands its Execute to MiniBankHelper.ValidatePurchase as
 * the OK callback, so the command runs only if the purchase check accepts; after the command
 * succeeds, the stored callback runs.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;

namespace Assets.ViewModel.Base.Forms.BlackMarket.BlackCrystals
{
    public class BlackMarketCaravansBoostContext : SimpleContext, ISettableContext<BlackMarketCaravansBoostContext.State>
    {
        private CaravansCapacityBoostType _caravanBoostType;
        private Action _callback;

        public readonly BlackMarketItemPriceContext ItemPrice = new BlackMarketItemPriceContext();
        public readonly StringProperty BoostValue = new StringProperty();

        public void Set(State state)
        {
            _caravanBoostType = state.Type;

            ItemPrice.Set(Resources.FromBlackCrystals(state.Type.Price.BlackCrystals), false);
            BoostValue.Set(state.Type.BoostValue);

            _callback = state.Callback;
        }

        public void OnBuy()
        {
            var buyCmd = new BuyCaravansCapacityBoostCmd(_caravanBoostType.TypeId);
            // IfOk wraps the command so the callback fires only on success; the null check lets a
            // State without a callback still buy.
            Action buyAction = buyCmd.IfOk(cmd =>
            {
                if(_callback != null)
                {
                    _callback();
                }
            }).Execute;

            // Math.Abs makes the amount handed to the purchase check non-negative whatever sign
            // ItemPrice.Price has.
            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params {Price = Resources.FromType(ResourceTypeId.BlackCrystals, Math.Abs(ItemPrice.Price)), OnOkCallback = buyAction});
        }

        public class State
        {
            public CaravansCapacityBoostType Type;
            public Action Callback;
        }
    }
}
