/*
 * Shows the skill-point offer and buys it. Set stores the count (1 by default) and shows the
 * per-point black-crystal price from static black-market data. OnBuy hands a BuySkillPointsCmd for
 * the stored count to MiniBankHelper.ValidatePurchase as the OK callback, so the command runs only
 * if the purchase check accepts.
 */
using System;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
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
    public class BlackMarketSkillPointsContext : SimpleContext, ISettableContext<Int32>
    {
        private int _extraSkills;
        
        public readonly BlackMarketItemPriceContext ItemPrice = new BlackMarketItemPriceContext();
        public readonly IntProperty SkillsCount = new IntProperty();

        public void Set(int count = 1)
        {
            _extraSkills = count;
            SkillsCount.Set(count);
            ItemPrice.Set(Resources.FromBlackCrystals(StaticData.Current.BlackMarketData.SkillPointBlackCrystalPrice), false);            
        }

        public void OnBuy()
        {
            // The command is created now but executed only from the purchase check's OK callback;
            // no parent callback is attached here.
            Action buyAction = new BuySkillPointsCmd(_extraSkills).Execute;

            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params { Price = Resources.FromType(ResourceTypeId.BlackCrystals, Math.Abs(ItemPrice.Price)), OnOkCallback = buyAction });
        }
    }
}
