/*
 * Presents one construction worker slot of the action panel, picked by index through Set, and
 * turns that worker's state into bindable properties and click handling. Refresh reads the worker
 * and its building, picks one of four panel states, and chooses the action button type.
 * RefreshOnNormalized then fills in the values that change over time: remaining times, progress
 * and a free boost when the boost price drops to zero. The click handlers act on the state and
 * action type stored by the last Refresh, so they follow what the panel currently shows.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Forms.BuildingShop;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.Model.Common.Misc;
using DateFormatModes = Assets.ViewModel.Base.Common.Misc.DateFormatModes;
using MiniBankHelper = Assets.ViewModel.Base.Common.Misc.MiniBankHelper;

namespace Assets.ViewModel.Base.Controls.ActionPanel
{
  public class ActionPanelBuildItemContext : RefreshableContext, ISettableContext<int>
  {
    public enum States
    {
      IsBusy,
      Ready,
      ReadyForBuy,
      Disabled
    }

    private enum ActionTypes
    {
      BoostWithCrystals,
      FreeBoost,
      BuyWorker,
      BoostWithItems
    }

    /// <summary>
    /// Holds the States value as an int for binding; Refresh writes it last, after the time values
    /// are filled in, except on the buy path, which writes it early and returns.
    /// </summary>
    public readonly IntProperty State = new IntProperty();

    public readonly StringProperty Name = new StringProperty();

    public readonly BoolProperty HasAction = new BoolProperty();

    public readonly IntProperty BuildingTypeId = new IntProperty();

    public readonly IntProperty BuildingLevel = new IntProperty();

    public readonly FloatProperty BuildingProgress = new FloatProperty();

    public readonly StringProperty TimeLeft = new StringProperty();

    public readonly IntProperty ActionType = new IntProperty();

    public readonly StringProperty ActionText = new StringProperty();
    public readonly IntProperty BoostCost = new IntProperty();
    public readonly StringProperty WorkerPrice = new StringProperty();
    public readonly StringProperty AdditionalWorkerPrice = new StringProperty();
    public readonly BoolProperty IsAdditionalWorker = new BoolProperty();
    public readonly BoolProperty HaveAdditionalWorker = new BoolProperty();
    public readonly BoolProperty ShowAdditionalWorker = new BoolProperty();
    public readonly IntProperty WorkerIndex = new IntProperty();
    public readonly StringProperty AdditionalWorkerLeftTime = new StringProperty();
    /// <summary>
    /// Written only by Refresh; read by RefreshOnNormalized and by every click handler.
    /// </summary>
    private States _currentState;
    /// <summary>
    /// The action the button performs, written together with the public ActionType property so that
    /// BoostBuilding acts on the same choice the view shows.
    /// </summary>
    private ActionTypes _actionType;
    /// <summary>
    /// Set only when an additional worker item is offered in the ReadyForBuy state, and passed on
    /// when a worker is bought.
    /// </summary>
    private int _blackMarketItemTypeId;
    private Resources _workerPrice;
    private Resources _itemPrice;
    private string _name;

    /// <summary>
    /// Repeating the same index does nothing; a new index marks the context dirty so that the next
    /// refresh reads the other worker.
    /// </summary>
    public void Set(int workerIndex)
    {
      if (WorkerIndex.Value == workerIndex)
      {
        return;
      }

      WorkerIndex.Set(workerIndex);
      MarkAsDirty();
    }

    protected override void Subscribe(UserReadContext user)
    {
      // Worker changes and black market item changes (which alter the boost-with-items choice)
      // trigger a full Refresh; normalization ticks update the timers.
      Subscriber.Enable(user.Workers.OnChanged);
      Subscriber.EnableOnNormalized();
      Subscriber.Enable(user.BlackMarket.ItemsChanged);
    }

    protected override void RefreshOnNormalized(UserReadContext user)
    {
      // An index outside the worker array leaves every property as it was rather than throwing.
      if (WorkerIndex.Value < 0 || WorkerIndex.Value >= user.Workers.Workers.Length)
      {
        return;
      }

      var worker = user.Workers.Workers[WorkerIndex.Value];
      var buildingObject = worker.BuildingObject;
      // The remaining time of a temporary worker is shown only when Refresh did not mark the slot
      // Disabled; otherwise the text is cleared.
      if (worker.Until != null && _currentState != States.Disabled)
      {
        var activityLeft = worker.Until.Value - user.Normalization.Time;
        AdditionalWorkerLeftTime.Set(string.Format("({0})",
          FormatHelper.GetDateTimeString(activityLeft, DateFormatModes.ThreeValues, false, false, false, false)));
      }
      else
      {
        AdditionalWorkerLeftTime.Set(string.Empty);
      }

      if (buildingObject != null)
      {
        if (buildingObject.ConstructionInfo.IsStartingProgress)
        {
          // A construction that has only just started shows a localized text and zero progress
          // instead of a countdown.
          TimeLeft.SetLocalizedValue("forms-buildingInfo-upgradeControl-buildingWasStarted");
          BuildingProgress.Set(0);
        }
        else
        {
          var leftTime = buildingObject.ConstructionInfo.LeftTime;
          // A second or less counts as finished, so 0.8 s remaining shows an empty text instead of
          // a zero countdown.
          var hasLeftTime = leftTime != null && leftTime.Value.TotalSeconds > 1;
          TimeLeft.Set(!hasLeftTime
            ? string.Empty
            : FormatHelper.GetDateTimeString(leftTime.Value, DateFormatModes.Short, true));
          // Progress comes as a percentage and becomes a 0–1 fraction, so 45 becomes 0.45; a
          // missing value gives 0.
          BuildingProgress.Set(buildingObject.ConstructionInfo.Progress == null
            ? 0
            : buildingObject.ConstructionInfo.Progress.Value / 100.0f);

          var boostPrice = user.Shop.GetInstantObjectBoostPrice(buildingObject);

          // Without a boost price the method stops here, so BoostCost and the action keep their
          // previous values.
          if (boostPrice == null)
          {
            return;
          }

          BoostCost.Set((int) boostPrice.GoldMoney);

          // A zero gold price replaces the boost choice that Refresh made with a free boost, which
          // BoostBuilding then runs without a purchase check.
          if (BoostCost.Value == 0)
          {
            ActionType.Set((int) (_actionType = ActionTypes.FreeBoost));
            ActionText.SetLocalizedValue("controls-actionPanel-build-freeBoostAction");
          }
        }
      }
      else
      {
        TimeLeft.Set(string.Empty);
        BuildingProgress.Set(0);
      }
    }

    protected override void Refresh(UserReadContext user)
    {
      if (WorkerIndex.Value < 0 || WorkerIndex.Value >= user.Workers.Workers.Length)
      {
        return;
      }

      var worker = user.Workers.Workers[WorkerIndex.Value];
      // A worker with an end time is a temporary (additional) worker.
      IsAdditionalWorker.Set(worker.Until != null);

      var buildingObject = worker.BuildingObject;
      if (buildingObject != null)
      {
        BuildingTypeId.Set(buildingObject.Type.Id);
        BuildingLevel.Set(BuildingFormatHelper.GetBuildingPreviewLevel(buildingObject));
        _name = buildingObject.Type.Name;
      }
      else
      {
        // A worker with no building is named by its position counted from one, so index 0 is shown
        // as worker 1.
        _name =
          Model.Common.Localization.Localizer.Instance.Localize(
            "forms-buildingShop-workers_workerName", WorkerIndex.Value + 1);
      }

      Name.Set(_name);

      switch (worker.State)
      {
        case WorkerState.Busy:
          _currentState = States.IsBusy;
          UpdateBoostButton(user);
          break;
        case WorkerState.Ready:
          _currentState = States.Ready;
          HasAction.Set(false);
          break;
        case WorkerState.Disabled:
          // Only the first disabled worker that follows an enabled one can be bought. For workers
          // [Busy, Disabled, Disabled], index 1 becomes ReadyForBuy and index 2 stays Disabled; a
          // disabled worker at index 0 is always Disabled.
          if (WorkerIndex.Value > 0)
          {
            var prevWorker = user.Workers.Workers[WorkerIndex.Value - 1];
            if (prevWorker.State != WorkerState.Disabled)
            {
              _currentState = States.ReadyForBuy;
              State.Set((int) _currentState);
              _workerPrice = worker.Price;
              WorkerPrice.Set(_workerPrice == null ? 0 : (int) _workerPrice.GoldMoney);
              UpdateBuyWorkerButton();
              ShowAdditionalWorker.Set(StaticData.Current.BlackMarketData.AdditionalWorkersIds.Count > 0);
              if (ShowAdditionalWorker)
              {
                // Only the first configured additional worker item is offered; its id is kept for
                // BuyWorker.
                _blackMarketItemTypeId =StaticData.Current.BlackMarketData.AdditionalWorkersIds[0];
                var itemType = StaticData.Current.BlackMarketData.GetType(_blackMarketItemTypeId);
                HaveAdditionalWorker.Set(user.BlackMarket.HasItems(itemType));
                _itemPrice = user.Shop.GetBlackMarketItemPrice(itemType);
                AdditionalWorkerPrice.Set(_itemPrice == null ? 0 : (int) _itemPrice.GoldMoney);
              }
              // The buy path returns before the additional worker option is hidden and before the
              // timers are refreshed, so both stay as set above.
              return;
            }
          }
          _currentState = States.Disabled;
          HasAction.Set(false);
          break;
      }

      // Every state except ReadyForBuy hides the additional worker option.
      ShowAdditionalWorker.Set(false);

      RefreshOnNormalized(user);
      State.Set((int)_currentState);
    }

    public void OnBuildingClick()
    {
      using (var user = AppModel.ReadUser())
      {
        var worker = user.Workers.Workers[WorkerIndex.Value];
        // Unlike Refresh, this handler indexes the array without a bounds check and simply returns
        // when there is no building to show.
        if (worker == null || worker.BuildingObject == null)
        {
          return;
        }

        AppViewModel.Forms.Open(FormType.BuildingInfoForm,
          new BuildingInfoContext.State(new UserRef<SceneObject>(user, worker.BuildingObject)));
      }
    }

    private void ShowBuildingShop(bool openWorkersTab = false)
    {
      using (var user = AppModel.ReadUser())
      {
        // Opens the shop on the first Standard slot in static order that has no building; when
        // every such slot is occupied, nothing opens.
        var freeSlot =
          StaticData.Current.SlotData.Slots.FirstOrDefault(
            s =>
              user.Sector.GetBuildingOnSlot(s.Id) == null &&
              s.KindId == SlotKindId.Standard);
        if (freeSlot != null)
        {
          AppViewModel.Forms.Open(FormType.BuildingShop,
            new BuildingShopContext.State
            {
              SlotId = freeSlot.Id,
              TabToOpen = openWorkersTab ? BuildingShopContext.Tabs.Workers : BuildingShopContext.Tabs.RegularBuildings
            });
        }
      }
    }

    private void BoostBuilding()
    {
      UserRef<SceneObject> objRef;
      Resources boostPrice = null;
      // The reference and the crystal price are captured while the user context is open, because
      // the dispatch below runs after it has been disposed.
      using (var user = AppModel.ReadUser())
      {
        var worker = user.Workers.Workers[WorkerIndex.Value];
        if (worker == null || worker.BuildingObject == null)
        {
          return;
        }
        objRef = new UserRef<SceneObject>(user, worker.BuildingObject);

        if (_actionType == ActionTypes.BoostWithCrystals)
        {
          boostPrice = user.Shop.GetInstantObjectBoostPrice(worker.BuildingObject);
        }
      }

      switch (_actionType)
      {
        case ActionTypes.BoostWithItems:
          AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(objRef));
          break;
        case ActionTypes.FreeBoost:
        case ActionTypes.BoostWithCrystals:
          var buyBoostRequest = new BuyBuildingBoostCmd(objRef);
          if (_actionType == ActionTypes.FreeBoost)
          {
            buyBoostRequest.Execute();
            return;
          }
          // A crystal boost runs its command only through the purchase check's OK callback.
          MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
          {
            Price = boostPrice,
            OnOkCallback = buyBoostRequest.Execute
          });
          break;
      }
    }

    private void BuyWorker(bool isAdditionalWorker)
    {
      // A regular worker is always bought; an additional worker is bought only while the option is
      // shown, because only then has the item id been set.
      if (!isAdditionalWorker || ShowAdditionalWorker)
      {
        ConstructionWorkerHelper.BuyAndUseWorker(isAdditionalWorker, _blackMarketItemTypeId);
      }
    }

    private void UpdateBuyWorkerButton()
    {
      HasAction.Set(true);
      ActionType.Set((int) (_actionType = ActionTypes.BuyWorker));
      ActionText.SetLocalizedValue("controls-actionPanel-build-buyWorkerAction");
    }

    private void UpdateBoostButton(UserReadContext user)
    {
      HasAction.Set(true);
      // Takes the black market items stored under type key 5 that shorten time. If the user owns
      // any of them, the button opens the boost form; otherwise it offers a crystal boost.
      var boostItems = StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[5].Where(item => item.BoostData.TimeSeconds > 0);
      ActionType.Set((int) (_actionType =
        boostItems.Any(itemType => user.BlackMarket.GetItemsCount(itemType.Id) > 0)
          ? ActionTypes.BoostWithItems
          : ActionTypes.BoostWithCrystals));
      ActionText.SetLocalizedValue("controls-actionPanel-build-boostAction");
    }

    public void OnImageClick()
    {
      // In the buy state the image opens the shop on the workers tab, while the action button buys
      // directly.
      if (_currentState == States.ReadyForBuy)
      {
        ShowBuildingShop(true);
        return;
      }

      OnActionButtonClick();
    }

    public void OnActionButtonClick()
    {
      // Disabled has no action, so clicks in that state do nothing.
      switch (_currentState)
      {
        case States.ReadyForBuy:
          BuyWorker(false);
          break;
        case States.IsBusy:
          BoostBuilding();
          break;
        case States.Ready:
          ShowBuildingShop();
          break;
      }
    }

    public void OnAdditionalWorkerClick()
    {
      if (_currentState == States.ReadyForBuy)
      {
        BuyWorker(true);
      }
    }
  }
}
