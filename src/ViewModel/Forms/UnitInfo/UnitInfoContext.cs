/*
 * Backs the unit info form. Refresh derives the title, training time and a view mode from the
 * state's unit type, owner and source, and fills the description, parameter and required-objects
 * child contexts. SetViewMode then picks which purchase child, if any, is enabled. _currentContext
 * tracks the active purchase child so it can be disabled before switching and when the form's
 * children are disabled. The Show flags tell the view which purchase panel to display.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.TechInfo;
using Assets.ViewModel.Forms.UnitInfo;
using Assets.ViewModel.Base.Forms.UnitInfo;
using UnityEngine;

namespace Assets.ViewModel.Forms.UnitInfo{
  public class UnitInfoContext : FormContext<UnitInfoContext.State>
  {
    public enum UnitSource
    {
      Default,
      BlackMarket,
      Quest,        
      NonBuyingSource,
      Training,
      Bunker
    }

    public enum UnitInfoFormMode
    {
      CanBuy,
      SomeMissing,
      DayPurchaseLimitReached,
      NonBuyUnits
    }

    public class State
    {
      public readonly SceneObjectType UnitType;
      public UnitSource Source;
      public long UnitsForResurrectionQuantity;
      public TroopsOwnerType OwnerType;

      /// <summary>
      /// A null lossCount leaves UnitsForResurrectionQuantity at 0.
      /// </summary>
      public State(SceneObjectType sceneObj, UnitSource unitSource, long? lossCount, TroopsOwnerType troopOwnerType)
      {
        Source = unitSource;
        UnitType = sceneObj;
        OwnerType = troopOwnerType;
        if (lossCount != null)
          UnitsForResurrectionQuantity = (long)lossCount;
      }

      public State()
      { }
    }

    private long _unitTrainingTime;
    private bool _isStrategist;
    private UnitInfoFormMode _viewMode;
    /// <summary>
    /// The purchase child that SetViewMode last enabled, or null after EnableChildren.
    /// </summary>
    private IContext _currentContext;
    public readonly BoolProperty ShowDefaultContext = new BoolProperty();
    public readonly BoolProperty ShowBlackmarketContext = new BoolProperty();
    public readonly BoolProperty ShowHospitalContext = new BoolProperty();
    public readonly ResourcesContext RequiredResources = new ResourcesContext();

    public readonly UnitDescriptionContext DescriptionContext = new UnitDescriptionContext();
    public readonly UnitParametersContext ParametersContext = new UnitParametersContext();
    public readonly UnitRequiredObjectsContext RequiredObjectsContext = new UnitRequiredObjectsContext();
    public readonly UnitInfoDefaultContext DefaultContext = new UnitInfoDefaultContext();
    public readonly UnitInfoBlackMarketContext BlackMarketContext = new UnitInfoBlackMarketContext();

    protected override void DisableChildren()
    {
      if(_currentContext != null)
        _currentContext.Disable();
    }
    protected override void EnableChildren()
    {
      // Cleared so that the first SetViewMode after enabling has nothing to disable.
      _currentContext = null;
    }

    protected override void Refresh(UserReadContext user)
    {
      SceneObjectType type = CurrentState.UnitType;
      int? troopLevel = null;
      SceneObjectType techType = null;

      // Only troop types update _isStrategist; for other types it keeps the value from an earlier
      // refresh.
      if (CurrentState.UnitType.IsTroop)
        _isStrategist = CurrentState.UnitType.TroopsInfo.SupportParameters != null;

      if (CurrentState.OwnerType == TroopsOwnerType.Own)
      {
        TitleText.Set(TroopsHelper.GetTroopNameString(user, type));
        troopLevel = TroopsHelper.GetTroopTechLevel(user, type);
        techType = TroopsHelper.GetTroopTechType(type);
      }
      else
        TitleText.Set(Localizer.Instance.Localize("forms-unitInfo-headerUnitText", type.Name));

      // Uses the level 1 construction seconds, or 0 for a type without sale info. For own
      // non-robot units this is replaced by the time that ParametersContext reports.
      _unitTrainingTime = type.SaleableInfo ==null 
        ? 0 : type.SaleableInfo.GetLevelInfo<SaleableLevelInfo>(1).ConstructionSeconds;

      // Own units outside the robot group get the full required-objects check, which decides the
      // view mode. Everything else is shown as NonBuyUnits, with foreign-owner parameters and the
      // required list hidden.
      if (CurrentState.OwnerType == TroopsOwnerType.Own && type.TroopsInfo.GroupId != TroopsGroupId.Robots)
      {
        RequiredObjectsContext.Set(user, type, CurrentState.Source, _isStrategist);
        _viewMode = RequiredObjectsContext.Mode;

        ParametersContext.Set(user, type, _unitTrainingTime, CurrentState.Source, CurrentState.OwnerType);
        _unitTrainingTime = ParametersContext.GetUnitTrainigTime();

        DescriptionContext.Set(user, type, troopLevel, techType);
      }
      else
      {
        _viewMode = UnitInfoFormMode.NonBuyUnits;
        ParametersContext.Set(user, CurrentState.UnitType, _unitTrainingTime, CurrentState.Source, TroopsOwnerType.Foreigh);
        DescriptionContext.Set(user, type, troopLevel, techType);
        RequiredObjectsContext.ShowRequired.Set(false);
      }

      this.SetViewMode();
    }

    private void SetViewMode()
    {
      // The previous child is disabled before a new one is chosen.
      if (_currentContext != null)
        _currentContext.Disable();

      switch (_viewMode)
      {
        case UnitInfoFormMode.CanBuy:
          // Training and Bunker have no case here, and the modes below set no child. In those
          // cases _currentContext is not reassigned, so the child it already held is enabled again
          // at the end.
          switch (CurrentState.Source)
          {
            case UnitSource.Default: 
              _currentContext = DefaultContext;
              // Default, Quest and NonBuyingSource all use DefaultContext and differ only in the
              // two flags passed. NonBuyingSource also hides every purchase panel.
              DefaultContext.Set(CurrentState.UnitType, CurrentState.OwnerType, false, false);
              this.SetContextUIActivity(true, false, false);
              break;

            case UnitSource.Quest: 
              _currentContext = DefaultContext;
              DefaultContext.Set(CurrentState.UnitType, CurrentState.OwnerType, true, false); // hack for quests
              this.SetContextUIActivity(true, false, false);
              break;

            case UnitSource.BlackMarket: 
              _currentContext = BlackMarketContext;
              // The black market child gets only the unit type; it loads its own price and limits
              // when it refreshes.
              BlackMarketContext.Set(CurrentState.UnitType);
              this.SetContextUIActivity(false, true, false);
              break;

            case UnitSource.NonBuyingSource:
              _currentContext = DefaultContext;
              DefaultContext.Set(CurrentState.UnitType, CurrentState.OwnerType, false, true); 
              this.SetContextUIActivity(false, false, false);
              break;
          }
          break;

        case UnitInfoFormMode.SomeMissing:
        case UnitInfoFormMode.DayPurchaseLimitReached:
        case UnitInfoFormMode.NonBuyUnits:
          this.SetContextUIActivity(false, false, false);
          break;
      }

      if (_currentContext != null)
        _currentContext.Enable();
    }

    /// <summary>
    /// Sets all three panel flags together, so a stale flag from an earlier mode never stays on.
    /// </summary>
    private void SetContextUIActivity(bool showDefault, bool showBlackMarket, bool showHospital)
    {
      ShowDefaultContext.Set(showDefault);
      ShowBlackmarketContext.Set(showBlackMarket);
      ShowHospitalContext.Set(showHospital);
    }
  }
}
