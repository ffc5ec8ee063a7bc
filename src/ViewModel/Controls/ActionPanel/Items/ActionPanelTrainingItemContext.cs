/*
 * Drives one action-panel slot for a single troops group. It shows the group's first training
 * order with progress and a boost, or a prompt to open the unit shop, or, when the group is
 * locked, the requirement that blocks it. Refresh runs on order changes and on changes to the
 * tracked technology or building. It picks the slot state, the current order and the boost kind.
 * RefreshOnNormalized then redraws progress, time and crystal cost from that order on each
 * normalization tick. The click handlers read the same fields to decide which form or popup to
 * open.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Forms.TechInfo;
using Assets.ViewModel.Forms.UnitShop;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Controls.ActionPanel.Items {
  public class ActionPanelTrainingItemContext : RefreshableContext {
    private readonly TroopsGroupId _currentGroup;
    private ActionTypes _actionType;
    private BoostTypes _boostType;
    private TroopsOrder _currnetOrder;
    private SceneObjectType _currentSot;
    private SceneObjectType _lockedTech;
    private SceneObjectType _lockedBuilding;

    public readonly IntProperty Group = new IntProperty();
    public readonly IntProperty ActionType = new IntProperty();
    public readonly StringProperty Name = new StringProperty();
    public readonly StringProperty BadgeText = new StringProperty();
    public readonly IntProperty TroopsType = new IntProperty();
    public readonly FloatProperty Progress = new FloatProperty();
    public readonly StringProperty TimeLeft = new StringProperty();
    public readonly StringProperty ActionText = new StringProperty();
    public readonly IntProperty BoostCost = new IntProperty();
    public readonly IntProperty BoostType = new IntProperty();

    public ActionPanelTrainingItemContext(TroopsGroupId group) {
      _currentGroup = group;
      Group.Set((int)_currentGroup);
    }

    #region RefreshableContext

    /// <summary>
    /// Fills every bound property with fixed sample values and reads no user data.
    /// </summary>
    protected override void RefreshFake() {
      ActionType.Set((int)ActionTypes.GroupIsEmpty);
      Name.Set("Worker 1");
      BadgeText.Set(string.Empty);
      TroopsType.Set((int)TroopsTypeId.InfantryUnit1);
      Progress.Set(0.5f);
      TimeLeft.Set("12м. 33с.");
      BoostCost.Set(1500);
      BoostType.Set((int)BoostTypes.BoostWithItems);
      ActionText.Set("Изучить");
    }

    protected override void Subscribe(UserReadContext user) {
      Subscriber.Enable(user.Troops.Factory.OnTroopsOrderChanged);
      // Technology and building events pass the filter only when they match the requirement stored
      // by the last locked-state Refresh, so other unlocks do not trigger a refresh.
      Subscriber.Enable(user.Technologies.OnChanged, o => _lockedTech != null && o.TypeId == _lockedTech.Id);
      Subscriber.Enable(user.Sector.OnBuildingFinished, o => _lockedBuilding != null && o.TypeId == _lockedBuilding.Id);
      Subscriber.EnableOnNormalized();
    }

    /// <summary>
    /// Depends on _currnetOrder and _boostType from the latest Refresh, so it only redraws the
    /// figures that change over time.
    /// </summary>
    protected override void RefreshOnNormalized(UserReadContext user) {
      if (_currnetOrder == null) {
        Progress.Set(0f);
        TimeLeft.Set(string.Empty);
        BoostCost.Set(0);
        return;
      }

      var timeLeft = user.Troops.Factory.GetOrderTotalTimeLeft(_currnetOrder);
      var progress = user.Troops.Factory.GetOrderTotalProgress(_currnetOrder);
      if (progress != null) {
        // The factory reports progress in percent, while the property holds a fraction: 40 becomes
        // 0.4.
        Progress.Set(progress.Value / 100.0f);
        // Remaining time is shown only when it is more than one second; 0.8 s left shows an empty
        // string.
        var timeState = timeLeft != null && timeLeft.Value.TotalSeconds > 1;
        TimeLeft.Set(timeState ? DateFormatHelper.GetDateTimeString(timeLeft.Value, DateFormatModes.Short) : string.Empty);
      } else {
        Progress.Set(0f);
        TimeLeft.Set(string.Empty);
      }

      // With item boosts the cost stays at the 0 set by Refresh; only crystal boosts show a live
      // price, or 0 when no price is returned.
      if (_boostType == BoostTypes.BoostWithCrystals) {
        var price = user.Shop.GetInstantTroopsOrderPrice(_currnetOrder);
        BoostCost.Set((price != null) ? (int)price.GoldMoney : 0);
      }
    }

    protected override void Refresh(UserReadContext user) {
      // Selects the group's first order first, because the state chosen below and the later click
      // handlers all depend on it.
      _currnetOrder = user.Troops.Factory.GetFirstOrder(_currentGroup);

      if (_currnetOrder == null) {
        // No order means either an empty group the user may fill or a locked group, as reported by
        // the factory.
        if (user.Troops.Factory.IsOrderEnabled(user, _currentGroup)) {
          _actionType = ActionTypes.GroupIsEmpty;
        } else {
          _actionType = ActionTypes.GroupIsLocked;
          var troopsType = TroopsTypeId.InfantryUnit1;
          // Takes the group's first-tier unit as the sample for finding the requirement; any group
          // not listed falls back to the infantry unit.
          switch (_currentGroup) {
            case TroopsGroupId.Infantry:
              troopsType = TroopsTypeId.InfantryUnit1;
              break;
            case TroopsGroupId.Armoured:
              troopsType = TroopsTypeId.ArmoredUnit1;
              break;
            case TroopsGroupId.Artillery:
              troopsType = TroopsTypeId.ArtilleryUnit1;
              break;
            case TroopsGroupId.Aerospace:
              troopsType = TroopsTypeId.AirUnit1;
              break;
          }
          var unit = StaticData.GetObjectType((int)troopsType);
          var buyableObject = user.Buying.GetBuyingObject(unit);

          var missingObjects = buyableObject.Buyable.MissingObjects.Select(o => StaticData.GetObjectType(o.TypeId));
          var missingList = missingObjects.ToList();
          // Keeps the first missing technology and the first missing building, which the
          // requirement button and the event filters in Subscribe use.
          _lockedTech = missingList.FirstOrDefault(type => type.IsTechnology);
          _lockedBuilding = missingList.FirstOrDefault(type => type.IsBuilding);
        }
        _currentSot = null;
      } else {
        _actionType = ActionTypes.GroupInProgress;
        _currentSot = StaticData.GetObjectType(_currnetOrder.TypeId);
      }
      ActionType.Set((int)_actionType);

      switch (_actionType) {
        case ActionTypes.GroupInProgress:
          if (_currentSot != null && _currnetOrder != null) {
            TroopsType.Set(_currentSot.Id);
            Name.Set(_currentSot.Name);

            var total = _currnetOrder.TotalCount;
            var pending = _currnetOrder.PendingCount;
            // Badge shows finished over total: total 10 with 3 pending gives "7/10".
            BadgeText.Set(string.Format("{0}/{1}", (total - pending), total));

            var bootableItems = StaticData.Current.BlackMarketData.Items.Where(item => item.BoostData != null);
            // Item boosting is chosen when the user has bought any black-market item that carries
            // boost data; otherwise the boost is paid in crystals.
            if (bootableItems.Any(item => user.BlackMarket.BoughtItems.Exists(bi => item.Id == bi.Id))) {
              _boostType = BoostTypes.BoostWithItems;
              BoostCost.Set(0);
            } else {
              _boostType = BoostTypes.BoostWithCrystals;
            }
            BoostType.Set((int)_boostType);
          }
          break;
        case ActionTypes.GroupIsEmpty:
          Name.Set(TroopsTypeInfoHelper.GetUnitGroup(_currentGroup));
          BadgeText.Set(string.Empty);
          ActionText.SetLocalizedValue("controls-actionPanel-training-toUnitsShop");
          break;
        case ActionTypes.GroupIsLocked:
          Name.Set(TroopsTypeInfoHelper.GetUnitGroup(_currentGroup));
          BadgeText.Set(string.Empty);
          ActionText.SetLocalizedValue("controls-actionPanel-training-open");
          break;
      }
    }
    #endregion

    public void OnBoostButtonClick() {
      // Without a current order and its unit type there is nothing to boost.
      if (_currnetOrder == null || _currentSot == null) {
        return;
      }

      using (var user = AppModel.ReadUser()) {
        if (_boostType == BoostTypes.BoostWithItems) {
          AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(new UserRef<TroopsOrder>(user, _currnetOrder), _currentSot.Id));
          return;
        }

        if (_boostType == BoostTypes.BoostWithCrystals) {
          var price = user.Shop.GetInstantTroopsOrderPrice(_currnetOrder);
          // Stops when the price check fails; MiniBankHelper.CheckAndOpen handles that case
          // itself.
          if (!MiniBankHelper.CheckAndOpen(price)) {
            return;
          }
          // The id is copied so the confirm callback buys the boost for the order shown when the
          // popup opened, even if a later Refresh replaces _currnetOrder.
          var orderId = _currnetOrder.Id;
          var state = new PurchaseConfirmationContext.State {
            Resources = price,
            OnOkClick = () => new BuyBoostCmd(BoostTypeId.InstantTroopsOrder, orderId).Execute()
          };
          AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, state);
          return;
        }
      }
    }

    public void OnActionButtonClick() {
      // A group in progress and an empty group both lead to the unit shop; only a locked group
      // leads to its requirement.
      switch (_actionType) {
        case ActionTypes.GroupInProgress:
        case ActionTypes.GroupIsEmpty:
          OnShowUnitsShopButtonClick();
          break;
        case ActionTypes.GroupIsLocked:
          OnShowRequiredButtonClick();
          break;
      }
    }

    public void OnShowUnitsShopQueueButtonClick() {
      AppViewModel.Forms.Open(FormType.UnitShopForm, new UnitShopContext.State { TabToOpen = UnitShopContext.Tab.Queue });
    }

    private void OnShowUnitsShopButtonClick() {
      UnitShopContext.Tab tabToOpen = UnitShopContext.Tab.Infantry;
      // Maps the group to its shop tab, with Infantry as the fallback for any group not listed.
      switch (_currentGroup) {
        case TroopsGroupId.Infantry:
          tabToOpen = UnitShopContext.Tab.Infantry;
          break;
        case TroopsGroupId.Armoured:
          tabToOpen = UnitShopContext.Tab.Armoured;
          break;
        case TroopsGroupId.Artillery:
          tabToOpen = UnitShopContext.Tab.Artillery;
          break;
        case TroopsGroupId.Aerospace:
          tabToOpen = UnitShopContext.Tab.Aerospace;
          break;
      }
      AppViewModel.Forms.Open(FormType.UnitShopForm, new UnitShopContext.State { TabToOpen = tabToOpen });
    }

    private void OnShowRequiredButtonClick() {
      // A missing technology takes precedence over a missing building; when neither was found,
      // nothing opens.
      if (_lockedTech != null) {
        AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(_lockedTech));
      } else if (_lockedBuilding != null) {
        int? maybeSlotId;
        using (var user = AppModel.ReadUser()) {
          // The target slot may be null, and it is passed on as such to the building info form.
          maybeSlotId = user.Sector.GetTargetSlot(_lockedBuilding.Id);
        }
        AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(_lockedBuilding, maybeSlotId));
      }
    }

    private enum ActionTypes {
      GroupInProgress,
      GroupIsEmpty,
      GroupIsLocked,
    }

    private enum BoostTypes {
      BoostWithItems,
      BoostWithCrystals,
    }
  }
}
