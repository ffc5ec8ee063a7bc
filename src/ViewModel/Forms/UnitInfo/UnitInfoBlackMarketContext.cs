/*
 * Drives the black market version of the unit purchase panel. Refresh reads the unit price from
 * the shop, copies it into FullCost, loads the min and max counts from static black market data
 * and resets the slider to 1. Moving the slider then scales the gold cost. OnBuy first asks the
 * troop model whether the count is safe and, if not, asks the user. It then goes through the
 * shared confirmation, and BuyUnits sends the purchase command.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.UnitInfo;
using Assets.ViewModel.Popups;
using System.Collections.Generic;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.UnitInfo{
  public class UnitInfoBlackMarketContext : UnitInfoBaseContext
  {
    public UnitInfoBlackMarketContext()
    {
    }

    protected override void Refresh(UserReadContext user)
    {
      this.CurrentUnitCost = user.Shop.GetBlackMarketPrice(this.CurrentUnitType.Id);
      // A separate copy, so scaling FullCost later leaves the unit price in CurrentUnitCost
      // unchanged.
      this.FullCost = new Resources(CurrentUnitCost.GoldMoney, CurrentUnitCost.Money, CurrentUnitCost.Uranium, CurrentUnitCost.Titanite, CurrentUnitCost.Biochips, CurrentUnitCost.BlackCrystals);
      this.SetMinMaxUnitsQuantity();

      // With the Initialize handlers attached, a change here runs ChangeSelectedValue. That copies
      // 1 into the input and sets FullCost gold to one unit's price.
      this.SliderSelectorValue.Set(1);
      this.RequiredResources.Set(FullCost, string.Empty);
    }

    public override void CheckAvailableQuantity(UserReadContext user)
    {
      // For this one type id, the minimum and its label are set to 3.
      if (this.CurrentUnitType.Id == 9032)
      {
        this.MinUnitQuantity.Set(3);
        this.MinUnitQuantityLabel.Set(3);
      }
    }

    private void SetMinMaxUnitsQuantity()
    {
      // Single throws unless exactly one black market entry matches the unit type id.
      this.MaxUnitQuantity.Set((int)Assets.Model.Gameplay.Static.StaticData.Current.BlackMarketData.TroopTypes.Single(t => (int)t.TroopsTypeId == this.CurrentUnitType.Id).MaxCount);
      this.MinUnitQuantity.Set((int)Assets.Model.Gameplay.Static.StaticData.Current.BlackMarketData.TroopTypes.Single(t => (int)t.TroopsTypeId == this.CurrentUnitType.Id).MinCount);
      this.MinUnitQuantityLabel.Set(1);
    }

    protected override void ChangeSelectedValue()
    {
      int value = (int)Math.Round(this.SliderSelectorValue.Value);
      this.InputSelectorValue.Set(value);
      if (value == 0)
        return;

      // Only the gold field is scaled. For example, a unit gold price of 40 and a value of 3 give
      // 120, while the other FullCost fields stay at one unit's price. A zero count leaves
      // FullCost as it was.
      this.FullCost.GoldMoney = this.CurrentUnitCost.GoldMoney * value;
      this.RequiredResources.Set(this.FullCost, string.Empty);
    }

    protected override void IncreaseValue()
    {
      double currentValue = Math.Round(this.SliderSelectorValue.Value);
      if (currentValue >= this.MaxUnitQuantity.Value)
        return;
      this.SliderSelectorValue.Set(currentValue + 1);
    }

    protected override void DecreaseValue()
    {
      int currentValue = (int)Math.Round(this.SliderSelectorValue.Value);
      // Stepping stops at the minimum. When the maximum is 0 or 1, there is nothing to step down
      // to.
      if (currentValue <= this.MinUnitQuantity.Value || this.MaxUnitQuantity.Value == 0 || this.MaxUnitQuantity.Value == 1)
        return;
      this.SliderSelectorValue.Set(currentValue - 1);
    }

    protected override void OnBuy()
    {
      int count = this.InputSelectorValue.Value;
      bool safeSale;
      using (UserReadContext ctx = AppModel.ReadUser())
      {
        Dictionary<int, long> q = new Dictionary<int, long> { { CurrentUnitType.Id, count } };
        safeSale = ctx.Troops.CheckOperationIsSafe(q);
      }

      // When the troop model reports the count as unsafe, a consumption popup asks first. Only a
      // yes answer leads on to the purchase confirmation.
      if (!safeSale)
      {
        AppViewModel.Popups.Open(PopupType.ConsumptionPerHourExceedPopup, new ConsumptionPerHourExceedPopupContext.State()
        {
          SetChoice = value =>
          {
            if (value)
              ShowBuyingConfirmationPopup();
          }
        });

        return;
      }

      this.ShowBuyingConfirmationPopup();
    }

    protected override void BuyUnits()
    { 
      var price = new Resources(CurrentUnitCost.GoldMoney, CurrentUnitCost.Money, CurrentUnitCost.Uranium, CurrentUnitCost.Titanite, CurrentUnitCost.Biochips, CurrentUnitCost.BlackCrystals);
      var count = this.InputSelectorValue.Value;
      // Scale acts on a copy here, so CurrentUnitCost keeps the unit price.
      price.Scale(count);
      var seccess = MiniBankHelper.CheckAndOpen(price);
      if(!seccess)
        return;
      // Runs only after MiniBankHelper.CheckAndOpen accepts the scaled price. The panel is marked
      // dirty both when the command starts and when it is cancelled or fails, so that it
      // refreshes.
      new BuyBlackMarketOfferCmd(this.CurrentUnitType.Id, count).IfCancelledOrError(cmd => this.MarkAsDirty()).IfStarting(cmd => this.MarkAsDirty()).Execute();
    }
  }
}
