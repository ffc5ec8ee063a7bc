/*
 * Drives one training slot of the action panel for a single troops group and exposes bindable
 * properties for its state, progress and boost options. Refresh fetches the group's first training
 * order and classifies the slot as in progress, empty or locked. It caches the order, unit type,
 * boost kind and the missing technology or building in fields. RefreshOnNormalized then reuses the
 * cached order to update progress, remaining time and crystal price, so it depends on Refresh
 * having run first. The event filters reuse the cached lock reasons, and the button handlers read
 * the cached state to open the boost form, a purchase confirmation, the unit shop or the info form
 * of a missing requirement.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Shop.BlackMarket;
using Assets.Model.Gameplay.Shop.BlackMarket;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;

namespace Assets.ViewModel.Base.Controls.ActionPanel.Items
{
    public class ActionPanelTrainingItemContext : RefreshableContext
    {
        /// <summary>
        /// These properties are bound by the view; ActionType and BoostType carry the int value of
        /// the private enums below, and Group carries the int of the troops group.
        /// </summary>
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

        /// <summary>
        /// The group is fixed for the context's lifetime; the other fields are recalculated by
        /// Refresh and read by later refreshes, event filters and click handlers.
        /// </summary>
        private readonly TroopsGroupId _currentGroup;
        private ActionTypes _actionType;
        private BoostTypes _boostType;
        private SceneObjectType _currentSot;
        /// <summary>
        /// Holds the group's first order, or null when nothing is being trained.
        /// </summary>
        private TroopsOrder _currnetOrder;
        /// <summary>
        /// These are the first missing technology and building that block the group's first unit;
        /// only the locked branch of Refresh assigns them.
        /// </summary>
        private SceneObjectType _lockedTech;
        private SceneObjectType _lockedBuilding;

        public ActionPanelTrainingItemContext(TroopsGroupId group)
        {
            _currentGroup = group;
            Group.Set((int)_currentGroup);
        }

        /// <summary>
        /// Fills every property with fixed sample values so the view has content without a user
        /// model.
        /// </summary>
        protected override void RefreshFake()
        {
            ActionType.Set((int)ActionTypes.GroupIsEmpty);
            Name.Set("Worker 1");
            BadgeText.Set(string.Empty);
            TroopsType.Set(1);
            Progress.Set(0.5f);
            TimeLeft.Set("12м. 33с.");
            BoostCost.Set(1500);
            BoostType.Set((int)BoostTypes.BoostWithItems);
            ActionText.Set("Изучить");
        }

        /// <summary>
        /// The technology and building filters compare against the cached lock reasons, so they
        /// pass nothing until Refresh has found a missing technology or building, and then only
        /// events for exactly that object.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable<TroopsOrder>(user.Troops.Factory.OnTroopsOrderChanged);
            Subscriber.Enable<SceneObject>(user.Technologies.OnChanged, o => _lockedTech != null && o.TypeId == _lockedTech.Id);
            Subscriber.Enable<SceneObject>(user.Sector.OnBuildingFinished, o => _lockedBuilding != null && o.TypeId == _lockedBuilding.Id);
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
            Subscriber.EnableOnNormalized();
        }

        /// <summary>
        /// Uses the order cached by the last Refresh rather than a fresh lookup, so only the
        /// time-dependent values are recomputed here.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            var order = _currnetOrder;

            if (order == null)
            {
                // With no order, progress, time and price are cleared so values from a finished
                // order do not remain.
                Progress.Set(0f);
                TimeLeft.Set(string.Empty);
                BoostCost.Set(0);
                return;
            }

            var timeLeftOrNull = user.Troops.Factory.GetOrderTotalTimeLeft(order);
            var progressOrNull = user.Troops.Factory.GetOrderTotalProgress(order);

            if (progressOrNull != null)
            {
                // The factory reports progress in percent while the property takes a fraction, so
                // 45 becomes 0.45.
                Progress.Set(progressOrNull.Value / 100f);
                // Remaining time is shown only when it is above one second; at one second or less,
                // or when it is unknown, the text is empty.
                var showTimeSpan = timeLeftOrNull != null && timeLeftOrNull.Value.TotalSeconds > 1;
                TimeLeft.Set(showTimeSpan ? FormatHelper.GetDateTimeString(timeLeftOrNull.Value, DateFormatModes.Short) : string.Empty);
            }
            else
            {
                Progress.Set(0f);
                TimeLeft.Set(string.Empty);
            }

            // With item boosting, Refresh has already zeroed the cost, so the price is looked up
            // only for crystal boosting; a null price shows as 0.
            if (_boostType == BoostTypes.BoostWithCrystals)
            {
                var crystalPrice = user.Shop.GetInstantTroopsOrderPrice(order);
                BoostCost.Set(crystalPrice != null ? (int)crystalPrice.GoldMoney : 0);
            }
        }

        /// <summary>
        /// Classifies the slot from the group's first order: an order means in progress, and no
        /// order means empty if ordering is enabled for the group, otherwise locked.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            _currnetOrder = user.Troops.Factory.GetFirstOrder(_currentGroup);

            if (_currnetOrder == null)
            {
                if (user.Troops.Factory.IsOrderEnabled(user, _currentGroup))
                {
                    _actionType = ActionTypes.GroupIsEmpty;
                }
                else
                {
                    _actionType = ActionTypes.GroupIsLocked;

                    // Each group is represented by its first unit type; a group not listed in the
                    // switch falls back to the first infantry unit.
                    TroopsTypeId troopsTypeId = TroopsTypeId.InfantryUnit1;

                    switch (_currentGroup)
                    {
                        case TroopsGroupId.Infantry:
                            troopsTypeId = TroopsTypeId.InfantryUnit1;
                            break;
                        case TroopsGroupId.Armoured:
                            troopsTypeId = TroopsTypeId.ArmoredUnit1;
                            break;
                        case TroopsGroupId.Artillery:
                            troopsTypeId = TroopsTypeId.ArtilleryUnit1;
                            break;
                        case TroopsGroupId.Aerospace:
                            troopsTypeId = TroopsTypeId.AirUnit1;
                            break;
                    }

                    var unitGroup = StaticData.GetObjectType((int)troopsTypeId);
                    // Collects the unmet prerequisites for buying that unit and keeps the first
                    // technology and the first building among them, which the event filters and
                    // the action button use.
                    var missingObjects = user.Buying.GetBuyingObject(unitGroup).Buyable.MissingObjects.Select(o => StaticData.GetObjectType(o.TypeId)).ToList();
                    _lockedTech = missingObjects.FirstOrDefault(type => type.IsTechnology);
                    _lockedBuilding = missingObjects.FirstOrDefault(type => type.IsBuilding);
                }

                // Without an order there is no unit type, which also makes the boost button do
                // nothing.
                _currentSot = null;
            }
            else
            {
                _actionType = ActionTypes.GroupInProgress;
                _currentSot = StaticData.GetObjectType(_currnetOrder.TypeId);
            }

            ActionType.Set((int)_actionType);

            switch (_actionType)
            {
                case ActionTypes.GroupInProgress:
                    // Both values were set together above, so this guard only matters if the
                    // static data has no type for the order's id.
                    if (_currentSot != null && _currnetOrder != null)
                    {
                        TroopsType.Set(_currentSot.Id);
                        Name.Set(_currentSot.Name);

                        var totalCount = _currnetOrder.TotalCount;
                        var pendingCount = _currnetOrder.PendingCount;
                        // Shows finished units over total, so a total of 10 with 3 pending gives
                        // "7/10".
                        BadgeText.Set(string.Format("{0}/{1}", totalCount - pendingCount, totalCount));

                        // These are the black market training boost items that actually reduce
                        // time; if the user owns any of them, boosting goes through items and the
                        // crystal cost is hidden, otherwise it goes through crystals priced in
                        // RefreshOnNormalized.
                        var BBitems = StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[(int)BlackMarketItemType.Train].Where(item => item.BoostData.TimeSeconds > 0d);

                        if (BBitems.Any(item =>  user.BlackMarket.BoughtItems.FirstOrDefault(bi => item.Id == (int)bi.TypeId) != null))
                        {
                            _boostType = BoostTypes.BoostWithItems;
                            BoostCost.Set(0);
                        }
                        else
                        {
                            _boostType = BoostTypes.BoostWithCrystals;
                        }

                        BoostType.Set((int)_boostType);
                    }
                    break;

                case ActionTypes.GroupIsEmpty:
                    Name.Set(_currentGroup.GetUnitGroup());
                    BadgeText.Set(string.Empty);
                    ActionText.SetLocalizedValue("controls-actionPanel-training-toUnitsShop");
                    break;

                case ActionTypes.GroupIsLocked:
                    Name.Set(_currentGroup.GetUnitGroup());
                    BadgeText.Set(string.Empty);
                    ActionText.SetLocalizedValue("controls-actionPanel-training-open");
                    break;
            }
        }

        /// <summary>
        /// Needs both an order and its unit type, which Refresh sets only for a group in progress.
        /// </summary>
        public void OnBoostButtonClick()
        {
            if (_currnetOrder == null || _currentSot == null)
            {
                return;
            }

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var order = new UserRef<TroopsOrder>(user, _currnetOrder);
                // The price is read even for item boosting, but only the crystal branch uses it.
                var instantBuyPrice = user.Shop.GetInstantTroopsOrderPrice(_currnetOrder);

                if (_boostType == BoostTypes.BoostWithItems)
                {
                    AppViewModel.Forms.Open(FormType.BoostForm, new Forms.Boost.BoostContext.State(order, _currentSot.Id));
                }
                else if (_boostType == BoostTypes.BoostWithCrystals)
                {
                    // The confirmation popup opens only when CheckAndOpen returns true; confirming
                    // runs BuyTroopsOrderBoostCmd for the wrapped order.
                    if (MiniBankHelper.CheckAndOpen(instantBuyPrice))
                    {
                        AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, Popups.PurchaseConfirmationContext.State.MakePurchaseConfirmation(instantBuyPrice, new BuyTroopsOrderBoostCmd(order).Execute));
                    }
                }
            }
        }

        /// <summary>
        /// In progress and empty both lead to the unit shop; locked leads to the first missing
        /// requirement.
        /// </summary>
        public void OnActionButtonClick()
        {
            switch (_actionType)
            {
                case ActionTypes.GroupInProgress:
                case ActionTypes.GroupIsEmpty:
                    OnShowUnitsShopButtonClick();
                    break;
                case ActionTypes.GroupIsLocked:
                    OnShowRequiredButtonClick();
                    break;
                default:
                    break;
            }
        }

        public void OnShowUnitsShopQueueButtonClick()
        {
            AppViewModel.Forms.Open(FormType.UnitShopForm, new Forms.UnitShop.UnitShopBaseContext.State(Forms.UnitShop.UnitShopBaseContext.Tab.Queue));
        }

        /// <summary>
        /// Opens the shop on the tab matching the group, with infantry as the fallback.
        /// </summary>
        private void OnShowUnitsShopButtonClick()
        {
            var tab = Forms.UnitShop.UnitShopBaseContext.Tab.Infantry;

            switch (_currentGroup)
            {
                case TroopsGroupId.Infantry:
                    tab = Forms.UnitShop.UnitShopBaseContext.Tab.Infantry;
                    break;
                case TroopsGroupId.Armoured:
                    tab = Forms.UnitShop.UnitShopBaseContext.Tab.Armoured;
                    break;
                case TroopsGroupId.Artillery:
                    tab = Forms.UnitShop.UnitShopBaseContext.Tab.Artillery;
                    break;
                case TroopsGroupId.Aerospace:
                    tab = Forms.UnitShop.UnitShopBaseContext.Tab.Aerospace;
                    break;
            }

            AppViewModel.Forms.Open(FormType.UnitShopForm, new Forms.UnitShop.UnitShopBaseContext.State(tab));
        }

        /// <summary>
        /// A missing technology takes priority over a missing building; if neither was found,
        /// nothing opens.
        /// </summary>
        private void OnShowRequiredButtonClick()
        {
            if (_lockedTech != null)
            {
                AppViewModel.Forms.Open(FormType.TechInfoForm, new Forms.TechInfo.TechInfoContext.State(_lockedTech));
            }
            else if (_lockedBuilding != null)
            {
                int? mainBuildingSlot;

                // The slot lookup runs inside its own user read, which is released before the form
                // opens; a null slot is passed on as is.
                using (var user = AppModel.ReadUser())
                {
                    mainBuildingSlot = user.Sector.GetTargetSlot(_lockedBuilding.Id);
                }
                AppViewModel.Forms.Open(FormType.BuildingInfoForm, new Forms.BuildingInfo.BuildingInfoContext.State(_lockedBuilding, mainBuildingSlot));
            }
        }

        #region Types

        /// <summary>
        /// The int values of these members are what ActionType and BoostType expose, so reordering
        /// them changes what the view receives.
        /// </summary>
        private enum ActionTypes
        {
            GroupInProgress,
            GroupIsEmpty,
            GroupIsLocked,
        }

        private enum BoostTypes
        {
            BoostWithItems,
            BoostWithCrystals
        }
        #endregion
    }
}
