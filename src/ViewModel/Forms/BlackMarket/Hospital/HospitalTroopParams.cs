/*
 * Holds one hospital resurrection row: a troop type with its count of lost units, a unit price
 * after discount, and a quantity picker made of a numeric input and a slider. Set fills the row
 * from a type id and count. While the row is enabled, the input and slider feed each other, and
 * each slider change reports the rounded count and prices through SelectedQuantityChanged.
 * HospitalTroopParams is the payload of that report.
 */
using System;
using System.Collections.Generic;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.UnitInfo;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.BlackMarket.Hospital
{
   /// <summary>
   /// Payload of SelectedQuantityChanged: the chosen count, the discounted and undiscounted unit
   /// prices, and whether the row is free.
   /// </summary>
   public class HospitalTroopParams
   {
      public int Count;
      public double Price;
      public double InitialPrice;
      public bool Free;
   }


   public class HospitalListItemContext : SimpleContext
   {
      private double _unitCostWithDiscount;
      private double _unitInitialCost;

      public readonly BoolProperty IsFirstElement = new BoolProperty();
      public readonly BoolProperty IsFree = new BoolProperty();
      public readonly StringProperty FirstBlockTitle = new StringProperty();
      public readonly StringProperty UnitTitle = new StringProperty();
      public readonly StringProperty TotalPrice = new StringProperty();
      public readonly StringProperty RealPrice = new StringProperty();
      public readonly StringProperty Percent = new StringProperty();
      public readonly IntProperty CurrentId = new IntProperty();
      public readonly IntProperty MaxUnitQuantity = new IntProperty();
      public readonly IntProperty MinUnitQuantity = new IntProperty();
      public readonly DoubleProperty SliderSelectorValue = new DoubleProperty();
      public readonly IntProperty InputSelectorValue = new IntProperty();
      public readonly Property<SceneObjectType> UnitType = new Property<SceneObjectType>();

      public readonly IntProperty KindId = new IntProperty();
      public readonly BoolProperty IsStrategist = new BoolProperty();

      public Action<int, HospitalTroopParams> SelectedQuantityChanged;

      /// <summary>
      /// kvp maps a troop type id to a unit count, which becomes the slider maximum after a cast to
      /// int.
      /// </summary>
      public void Set(UserReadContext user, KeyValuePair<int, long> kvp, bool isFirstElement, bool isFree, double discount, double resurrectionPercent = 0)
      {
         _unitInitialCost = user.Shop.GetResurrectionPrice((TroopsTypeId)kvp.Key).GoldMoney;
         // Discount is a percent and the deducted amount is floored. For 250 gold with 15, the
         // deduction is 37.5, floored to 37, leaving 213. A zero or negative discount keeps the
         // full price.
         _unitCostWithDiscount = discount > 0 ? _unitInitialCost - Math.Floor((_unitInitialCost*discount)/100) : _unitInitialCost;
         var type = StaticData.GetObjectType(kvp.Key);
         // An unknown id leaves the type, title, kind and strategist flag from any earlier Set.
         if (type != null)
         {
            UnitType.Set(type);
            UnitTitle.Set((string)type.Name);
            KindId.Set((int)type.TroopsInfo.KindId);
            // A type counts as a strategist when its troop info has support parameters.
            IsStrategist.Set(type.TroopsInfo.SupportParameters != null);
         }
         if (isFirstElement)
         {
            // Only the first row gets the block title; the free variant inserts
            // resurrectionPercent into its text.
            FirstBlockTitle.Set(isFree ? string.Format(Localizer.Instance.Localize("forms-hospitalForm-freeResurrectionForFewPercents"), resurrectionPercent) :
                                                                            Localizer.Instance.Localize("forms-hospitalForm-resurrectionWithDiscount"));
         }
         IsFirstElement.Set(isFirstElement);
         IsFree.Set(isFree);
         MaxUnitQuantity.Set((int)kvp.Value);
         Percent.Set(discount);
         TotalPrice.Set(_unitCostWithDiscount);
         RealPrice.Set(_unitInitialCost);
         CurrentId.Set(kvp.Key);
      }

      protected override void OnEnabled()
      {
         InputSelectorValue.OnChange += SelectionInputChanged;
         SliderSelectorValue.OnChange += ChangeSelectedValue;
      }

      protected override void OnDisabled()
      {
         // The input is reset while the handlers are still attached, so the zero reaches the
         // slider and is reported through SelectedQuantityChanged before unhooking.
         InputSelectorValue.Set(0);
         InputSelectorValue.OnChange -= SelectionInputChanged;
         SliderSelectorValue.OnChange -= ChangeSelectedValue;
      }

      public void SelectionInputChanged()
      {
         SliderSelectorValue.Set(InputSelectorValue.Value);
      }

      public void ChangeSelectedValue()
      {
         // Math.Round rounds halves to even, so 3.6 gives 4 and 2.5 gives 2.
         var roundedValue = (int)Math.Round(SliderSelectorValue.Value);
         InputSelectorValue.Set(roundedValue);
         // Nothing is reported until a callback is attached and Set has found a type.
         if(SelectedQuantityChanged != null && UnitType.Value != null)
            SelectedQuantityChanged.Invoke(UnitType.Value.Id, new HospitalTroopParams
                                                                 {
                                                                    Count = roundedValue, Price = _unitCostWithDiscount, Free = IsFree.Value, InitialPrice = _unitInitialCost
                                                                 });
      }

      public void IncreaseValue()
      {
         var currentValue = Math.Round(SliderSelectorValue.Value);

         // Stops at MaxUnitQuantity; below it, the rounded value goes up by one.
         if (currentValue >= MaxUnitQuantity.Value)
            return;

         SliderSelectorValue.Set(++currentValue);
      }

      public void DecreaseValue()
      {
         var currentValue = (int)Math.Round(SliderSelectorValue.Value);
         // Stops at MinUnitQuantity, and does nothing at all for a row whose maximum is zero.
         if (currentValue <= MinUnitQuantity.Value || MaxUnitQuantity.Value == 0)
            return;

         SliderSelectorValue.Set(--currentValue);
      }

      public void OnOpenUnitInfo()
      {
         AppViewModel.Forms.Open(FormType.UnitInfoForm, new UnitInfoContext.State(UnitType.Value, UnitInfoContext.UnitSource.NonBuyingSource, null, TroopsOwnerType.Own));
      }
   }
}
