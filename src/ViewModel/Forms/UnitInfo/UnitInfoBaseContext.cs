/*
 * Shared base for the unit purchase panels. It holds the quantity selector properties, the cost of
 * one unit and the full cost, and wires their change events together. Initialize links the text
 * input to the slider and reacts when the maximum or the stop value reaches zero, and each
 * normalized refresh calls CheckAvailableQuantity. Subclasses supply the quantity limits, the step
 * buttons and the buying itself. The base only decides whether a gold cost needs confirmation
 * before BuyUnits runs.
 */
using System;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.UnitInfo{
  public class UnitInfoBaseContext : RefreshableContext
  {
    #region Properties

    public readonly BoolProperty TrainingTimeLimitExceeded = new BoolProperty();
    public readonly StringProperty QueueTrainingTime = new StringProperty();
    public readonly StringProperty FullTrainingTime = new StringProperty();
    public readonly StringProperty FullTrainingTimeLabel = new StringProperty();


    public readonly IntProperty InputSelectorValue = new IntProperty();
    public readonly IntProperty MaxUnitQuantity = new IntProperty();
    public readonly IntProperty MinUnitQuantity = new IntProperty();
    public readonly IntProperty MinUnitQuantityLabel = new IntProperty();
    public readonly IntProperty SliderStopValue = new IntProperty();
    public readonly DoubleProperty SliderSelectorValue = new DoubleProperty();

    public readonly ResourcesContext RequiredResources = new ResourcesContext();

    protected SceneObjectType CurrentUnitType;
    /// <summary>
    /// Both start as all-zero resources, so ShowBuyingConfirmationPopup can read FullCost before a
    /// subclass refresh fills it.
    /// </summary>
    protected Resources CurrentUnitCost = new Resources(0,0,0,0,0,0);
    protected Resources FullCost = new Resources(0,0,0,0,0,0);
    #endregion

    #region Public Methods

    public UnitInfoBaseContext()
    {
    }

    public void Set(SceneObjectType sot)
    {
      // Only stores the type; subclasses read it when they refresh.
      CurrentUnitType = sot;
    }

    protected override void Initialize(UserReadContext user)
    {
      // A typed value reaches the slider through SelectionInputChanged, while slider changes go to
      // ChangeSelectedValue, which subclasses may override.
      this.InputSelectorValue.OnChange += this.SelectionInputChanged;
      this.SliderSelectorValue.OnChange += ChangeSelectedValue;
      this.MaxUnitQuantity.OnChange += OnMaxQuantityChanged;
      this.SliderStopValue.OnChange += OnStopValueChanged;
    }
    protected override void Subscribe(UserReadContext user)
    {
      Subscriber.EnableOnNormalized();
    }

    protected override void RefreshOnNormalized(UserReadContext user)
    {
      this.CheckAvailableQuantity(user);
    }

    protected virtual void OnStopValueChanged()
    {
    }
    protected void OnMaxQuantityChanged()
    {
      this.ZeroBorderReachCheck(this.MaxUnitQuantity.Value);
    }

    protected virtual void ChangeSelectedValue()
    {
      this.ZeroBorderReachCheck(this.SliderStopValue.Value);
    }

    /// <summary>
    /// When the given limit is zero, the input is cleared. The subclass then resets its cost
    /// parameters using a user context that is disposed after the call.
    /// </summary>
    private void ZeroBorderReachCheck(int value)
    {
      if (value != 0)
        return;
      this.InputSelectorValue.Set(0);
      using (UserReadContext ctx = AppModel.ReadUserOrUseCurrent())
      {
        this.ResetUnitCostParameters(ctx);
      }
    }

    protected virtual void ResetUnitCostParameters(UserReadContext user) { }

    protected void SelectionInputChanged()
    {
      this.SliderSelectorValue.Set(this.InputSelectorValue.Value);
    }

    protected virtual void BuyUnits()
    {
    }

    #endregion

    #region Commands

    /// <summary>
    /// Does nothing here. Because it runs on every normalized refresh, overrides set their quantity
    /// limits there.
    /// </summary>
    public virtual void CheckAvailableQuantity(UserReadContext user)
    {}

    public void IncreaseSelectedQuantity()
    {
      this.IncreaseValue();
    }

    protected virtual void IncreaseValue()
    {
    }

    public void DecreaseSelectedQuantity()
    {
      this.DecreaseValue();
    }

    protected virtual void DecreaseValue()
    {
    }

    public void StartTrainingUnits()
    {
      this.OnBuy();
    }

    protected virtual void OnBuy()
    {
    }

    protected void ShowBuyingConfirmationPopup()
    {
      // A gold cost of at most double.Epsilon buys at once. Otherwise a popup shows FullCost, and
      // its OK button runs BuyUnits.
      if (this.FullCost.GoldMoney <= double.Epsilon)
      {
        this.BuyUnits();
        return;
      }
      AppViewModel.Alerts.Open(PopupType.PurchaseConfirmationPopup, new PurchaseConfirmationContext.State()
      {
        Resources = this.FullCost,
        OnOkClick = new Action(this.BuyUnits)
      });
    }
    #endregion
  }
}
