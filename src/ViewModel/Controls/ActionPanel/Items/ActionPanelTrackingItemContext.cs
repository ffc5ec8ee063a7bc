/*
 * Drives one tracking slot of the action panel: it picks the moving unit with the least time left
 * for its fixed category (outgoing, incoming, enemy or allied), publishes that unit's order,
 * progress, time left and counter badges as bindable properties, and decides which button the unit
 * offers. A full Refresh re-selects the unit and sets the action type, then calls
 * RefreshOnNormalized, which only updates progress, time left, crystal cost and the cancel option
 * for the stored unit. _currentUnit and _actionType carry that choice to the click handlers, which
 * open forms or confirmation dialogs and run commands on the stored unit reference.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Forms.CommandCenter;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Controls.ActionPanel.Items
{
    public class ActionPanelTrackingItemContext : RefreshableContext
    {
        #region Contexts

        #region IntProperties

        /// <summary>
        /// Holds the States value as an int for binding, so the numeric order of the States members
        /// is what the view receives.
        /// </summary>
        public readonly IntProperty State = new IntProperty();
        /// <summary>
        /// Holds an ActionTypes value cast to int; kept in step with _actionType in Refresh and
        /// RefreshOnNormalized.
        /// </summary>
        public readonly IntProperty ActionType = new IntProperty();

        #endregion

        #region BoolProperties

        public readonly BoolProperty NoUnits = new BoolProperty();

        #endregion

        #region StringProperties

        /// <summary>
        /// Holds a UnitOrders value cast to int; it is left unchanged when the tracked unit has no
        /// payload or an order not mapped in Refresh.
        /// </summary>
        public readonly IntProperty UnitOrder = new IntProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty MainBadgeText = new StringProperty();
        public readonly StringProperty IntelligenceBadgeText = new StringProperty();
        public readonly StringProperty CaravansBadgeText = new StringProperty();
        /// <summary>
        /// True unless some moving attack carries a troops order other than Reinforcement; only
        /// FromSector can set it false.
        /// </summary>
        public readonly BoolProperty OnlyReinforcements = new BoolProperty();

        #endregion

        #region FloatProperties

        public readonly FloatProperty Progress = new FloatProperty();

        #endregion

        #region StringProperties

        public readonly StringProperty TimeLeft = new StringProperty();
        /// <summary>
        /// Instant-return price in gold for BoostWithCrystals, 0 when there is no unit or the
        /// action is Cancel, and left as it was for BoostWithItems.
        /// </summary>
        public readonly IntProperty BoostCost = new IntProperty();

        #endregion

        #endregion

        #region Nested classes

        public enum States
        {
            FromSector,
            ToSector,
            Enemies,
            Support
        }

        private enum UnitOrders
        {
            Attack,
            Occupation,
            Intelligence,
            Reinforcement,
            TradingSupport,
            TroopsReturn
        }

        private enum ActionTypes
        {
            None,
            Cancel,
            BoostWithItems,
            BoostWithCrystals
        }

        #endregion

        #region Fields

        private readonly States _state;
        /// <summary>
        /// Shared between the refresh methods and the click handlers; OnBoostButtonClick acts only
        /// on the two boost values.
        /// </summary>
        private ActionTypes _actionType;

        /// <summary>
        /// Replaced on every Refresh and wraps null when no unit matched; RefreshOnNormalized and
        /// OnCommandCenterOpenClick check IsNull before using it.
        /// </summary>
        private UserRef<Unit> _currentUnit;
        /// <summary>
        /// Set only when a matching building is found, so a later Refresh that finds none keeps the
        /// earlier reference.
        /// </summary>
        private UserRef<SceneObject> _commandCenterRef;

        #endregion

        #region Constructors

        /// <summary>
        /// The category is fixed for the object's lifetime and chooses both the localized title and
        /// the unit filter used in Refresh.
        /// </summary>
        public ActionPanelTrackingItemContext(States state)
        {
            _state = state;
            State.Set((int) _state);

            switch (_state)
            {
                case States.FromSector:
                    Name.SetLocalizedValue("controls-actionPanel-tracking-order_FromSector");
                    break;
                case States.ToSector:
                    Name.SetLocalizedValue("controls-actionPanel-tracking-order_ToSector");
                    break;
                case States.Enemies:
                    Name.SetLocalizedValue("controls-actionPanel-tracking-order_Enemies");
                    break;
                case States.Support:
                    Name.SetLocalizedValue("controls-actionPanel-tracking-order_Supporters");
                    break;
            }
        }

        #endregion

        #region Refresh

        /// <summary>
        /// Fills fixed sample values without reading any user data.
        /// </summary>
        protected override void RefreshFake()
        {
            ActionType.Set((int) ActionTypes.None);
            Name.Set("Worker 1");
            MainBadgeText.Set(string.Empty);
            IntelligenceBadgeText.Set(string.Empty);
            CaravansBadgeText.Set(string.Empty);
            Progress.Set(0.5f);
            TimeLeft.Set("12м. 33с.");
            BoostCost.Set(1500);
        }

        /// <summary>
        /// Unit add, remove and state-change events are subscribed so the tracked unit is chosen
        /// again when the set of units changes.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized();

            Subscriber.Enable(user.Units.OnUnitAdded);
            Subscriber.Enable(user.Units.OnUnitRemoved);
            Subscriber.Enable(user.Units.OnUnitStateChanged);
        }

        /// <summary>
        /// Updates only the values that change while the same unit keeps moving, without choosing
        /// the unit again.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (_currentUnit.IsNull)
            {
                Progress.Set(0);
                TimeLeft.Set(string.Empty);
                return;
            }

            Unit currentUnit = _currentUnit.Get(user);

            // Progress arrives as a percentage, so 37 becomes 0.37f; a unit without progress shows
            // 0.
            Progress.Set(currentUnit.Progress.HasValue ? (float) currentUnit.Progress.Value / 100 : 0);
            TimeLeft.Set(currentUnit.LeftTime.HasValue
                ? DateFormatHelper.GetDateTimeString(currentUnit.LeftTime.Value,
                    DateFormatModes.Short, true)
                : string.Empty);

            // Обновление ценателевпорта
            if (_actionType == ActionTypes.BoostWithCrystals)
            {
                // Only the crystal boost needs a live price, because the cost can change while the
                // unit travels.
                BoostCost.Set((int) user.Shop.GetInstantUnitReturnPrice(_currentUnit.Get(user)).GoldMoney);
            }

            // Обновление наличия действия отменить
            if (_actionType == ActionTypes.Cancel && !currentUnit.IsCancelable)
            {
                // Drops the cancel button as soon as the unit stops being cancelable, without
                // waiting for a full Refresh.
                _actionType = ActionTypes.None;
                ActionType.Set((int) _actionType);
            }
        }

        protected override void Refresh(UserReadContext user)
        {
            // Every filter starts at Any, and each state narrows only what it needs; only Enemies
            // is limited to troop units.
            UnitFilterTypeId unitFilterTypeId = UnitFilterTypeId.Any;
            UnitFilterStateId unitFilterStateId = UnitFilterStateId.Any;
            UnitFilterOwnerId unitFilterOwnerId = UnitFilterOwnerId.Any;

            switch (_state)
            {
                case States.FromSector:
                    unitFilterStateId = UnitFilterStateId.Outgoing;
                    unitFilterOwnerId = UnitFilterOwnerId.ThisUser;
                    break;
                case States.ToSector:
                    unitFilterStateId = UnitFilterStateId.Incoming;
                    unitFilterOwnerId = UnitFilterOwnerId.ThisUser;
                    break;
                case States.Enemies:
                    unitFilterTypeId = UnitFilterTypeId.Troops;
                    unitFilterStateId = UnitFilterStateId.Incoming;
                    unitFilterOwnerId = UnitFilterOwnerId.Enemy;
                    break;
                case States.Support:
                    unitFilterStateId = UnitFilterStateId.Incoming;
                    unitFilterOwnerId = UnitFilterOwnerId.Ally;
                    break;
            }

            List<Unit> allUnits = user.Units.GetUnits(unitFilterTypeId, unitFilterStateId, unitFilterOwnerId,
                TroopsOrderId.All);

            TimeSpan minimumDeliver = new TimeSpan();
            Unit currentUnit = null;

            // Keeps the unit with the smallest LeftTime and skips units without one; ties keep the
            // earlier unit. For LeftTime 5m, 2m, 2m the second unit is chosen.
            for (int i = 0; i < allUnits.Count; i++)
            {
                Unit unit = allUnits[i];
                if (unit == null)
                    continue;

                if (!unit.LeftTime.HasValue) continue;
                // The first unit with a LeftTime is always accepted, because currentUnit is still
                // null and minimumDeliver has no meaning yet.
                if (currentUnit != null && unit.LeftTime.Value >= minimumDeliver) continue;

                minimumDeliver = unit.LeftTime.Value;
                currentUnit = unit;
            }

            // These counts come from the user's moving units regardless of the state filter above;
            // the list is materialized because it is both counted and searched.
            List<Unit> allMovingAttacks = user.Units.GetMovingAttacks().ToList();
            int movingReconUnitsCount = user.Units.GetMovingReconCount();
            int movingCaravansCount = user.Units.GetMovingCaravansCount();
            int movingAttacksCount = allMovingAttacks.Count;

            // Если в секторе
            if (_state == States.FromSector)
            {
                var movingLimits = user.Technologies.GetMovingUnitCountLimit();

                // Badges read "moving/limit", so 3 moving attacks against a limit of 5 show "3/5".
                MainBadgeText.Set(string.Format("{0}/{1}", movingAttacksCount, movingLimits.AttackCount));
                IntelligenceBadgeText.Set(string.Format("{0}/{1}", movingReconUnitsCount, movingLimits.ReconCount));
                CaravansBadgeText.Set(string.Format("{0}/{1}", movingCaravansCount, movingLimits.CaravansCount));
                OnlyReinforcements.Set(!allMovingAttacks.Any(u => u.TroopsPayload != null
                                                && u.TroopsPayload.Order != TroopsOrderId.Reinforcement));
            }
            else if (_state == States.Support)
            {
                // Empty text hides a zero count instead of showing "0".
                MainBadgeText.Set(movingAttacksCount > 0
                    ? movingAttacksCount.ToString(CultureInfo.InvariantCulture)
                    : string.Empty);
                IntelligenceBadgeText.Set(string.Empty);
                CaravansBadgeText.Set(movingCaravansCount > 0
                    ? movingCaravansCount.ToString(CultureInfo.InvariantCulture)
                    : string.Empty);
                OnlyReinforcements.Set(true);
            }
            else
            {
                // Enemies and ToSector show how many units matched the filter, not the
                // moving-attack totals.
                MainBadgeText.Set(allUnits.Count > 0 ? allUnits.Count.ToString(CultureInfo.InvariantCulture) : string.Empty);
                IntelligenceBadgeText.Set(string.Empty);
                CaravansBadgeText.Set(string.Empty);
                OnlyReinforcements.Set(true);
            }

            // Stored before the action type is worked out so that the RefreshOnNormalized call
            // below reads the newly chosen unit.
            _currentUnit = new UserRef<Unit>(user, currentUnit);

            if (currentUnit == null)
            {
                NoUnits.Set(true);

                ActionType.Set((int) ActionTypes.None);

                // With no unit there is nothing to boost, so the cost is cleared together with the
                // action.
                BoostCost.Set(0);
            }
            else
            {
                NoUnits.Set(false);

                if (currentUnit.TradingPayload != null)
                {
                    // Караван снабжения
                    UnitOrder.Set((int) UnitOrders.TradingSupport);
                }
                else if (currentUnit.TroopsPayload != null)
                {
                    // A unit moving back, or one with a Return order, is shown as a return
                    // whatever its original troops order was.
                    if (currentUnit.StateMovingBack != null || currentUnit.TroopsPayload.Order == TroopsOrderId.Return)
                    {
                        // Каравн возвращения от Украденного
                        UnitOrder.Set((int)UnitOrders.TroopsReturn);
                    }
                    else
                    {
                        switch (currentUnit.TroopsPayload.Order)
                        {
                            case TroopsOrderId.Robbery:
                                UnitOrder.Set((int)UnitOrders.Attack);
                                break;
                            case TroopsOrderId.Occupation:
                                UnitOrder.Set((int)UnitOrders.Occupation);
                                break;
                            case TroopsOrderId.Intelligence:
                                UnitOrder.Set((int)UnitOrders.Intelligence);
                                break;
                            case TroopsOrderId.Reinforcement:
                                UnitOrder.Set((int)UnitOrders.Reinforcement);
                                break;
                        }
                    }
                }

                // Reset first so that a unit matching neither branch below offers no action.
                _actionType = ActionTypes.None;

                // Cancel is offered only for the user's own units that are still moving forward
                // and cancelable.
                if (currentUnit.StateMovingForward != null && currentUnit.IsCancelable &&
                     currentUnit.OwnerUserId == AppModel.UserId)
                {
                    _actionType = ActionTypes.Cancel;
                    BoostCost.Set(0);
                }
                else if (currentUnit.StateMovingBack != null && currentUnit.TargetUserId != 0)
                {
                    IEnumerable<BlackMarketItem> boostItems = StaticData.Current.BlackMarketData.Items.Where(
                        item => item.BoostData != null);

                    _actionType = boostItems.Any(itemType => user.BlackMarket.BoughtItems.Exists(item => itemType.Id == (int) item.Id))
                        ? ActionTypes.BoostWithItems
                        : ActionTypes.BoostWithCrystals;
                }

                ActionType.Set((int) _actionType);
                // Fills progress, time left and the crystal price for the new unit right away
                // instead of waiting for the next normalized update.
                RefreshOnNormalized(user);
            }

            // Looks up a building by the type id 110 and keeps the first one found for
            // OnCommandCenterOpenClick.
            SceneObject commandCenter = user.Sector.GetBuildingsByType(110).FirstOrDefault();
            if (commandCenter != null)
            {
                _commandCenterRef = new UserRef<SceneObject>(user, commandCenter);
            }
        }

        #endregion

        #region OnButtonClick

        public void OnCommandCenterOpenClick()
        {
            // Both a tracked unit and a building reference are required before the form opens.
            if (_currentUnit.IsNull || _commandCenterRef.IsNull)
                return;

            AppViewModel.Forms.Open(FormType.CommandCenter, new CommandCenterContext.State(_commandCenterRef)
                                                            {TabToOpen = CommandCenterContext.Tab.MovingUnits});
        }

        /// <summary>
        /// Cancel and None are ignored here; cancelling goes through OnCancelButtonClick.
        /// </summary>
        public void OnBoostButtonClick()
        {
            switch (_actionType)
            {
                case ActionTypes.BoostWithCrystals:
                    BoostMoving(false);
                    break;
                case ActionTypes.BoostWithItems:
                    BoostMoving(true);
                    break;
            }
        }

        public void OnCancelButtonClick()
        {
            string message;
            UserRef<Unit> unitRef = _currentUnit;

            // The user context is read only to choose the message text and is disposed before the
            // dialog opens.
            using (UserReadContext user = AppModel.ReadUser())
            {
                var unit = _currentUnit.Get(user);
                // Trading units get their own confirmation text; every other unit uses the general
                // cancel alert.
                message = unit.TradingPayload == null
                    ? "controls-actionPanel-tracking-cancelAlert"
                    : "controls-actionPanel-tracking-cancelTradingUnit";
            }

            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize(message), DialogResult.Yes | DialogResult.No, false,
                result =>
                {
                    if (result != DialogResult.Yes)
                        return;

                    // The command is given the reference rather than a unit object, so it works on
                    // the unit that was tracked when the dialog was opened.
                    new UnitCancelCmd(unitRef).Execute();
                });
        }

        /// <summary>
        /// The item boost hands the unit reference to the boost form, while the crystal boost asks
        /// for confirmation and runs the instant return directly.
        /// </summary>
        private void BoostMoving(bool withItems)
        {
            if (withItems)
            {
                AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_currentUnit));
            }
            else
            {
                using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
                {
                    UserRef<Unit> unitRef = _currentUnit;
                    // The price is computed again at click time, not taken from BoostCost, so the
                    // dialog shows the current amount.
                    var resources = user.Shop.GetInstantUnitReturnPrice(unitRef.Get(user));
                    // The confirmation opens only when CheckAndOpen returns true for these
                    // resources.
                    if (MiniBankHelper.CheckAndOpen(resources))
                    {
                        // The gold amount is passed as an argument to the localized confirmation
                        // text.
                        AppViewModel.Dialogs.OpenMessageBox(
                            Localizer.Instance.Localize("controls-actionPanel-tracking-boostAlert",
                                (int) resources.GoldMoney),
                            DialogResult.Yes | DialogResult.No,
                            false,
                            result =>
                            {
                                if (result != DialogResult.Yes)
                                    return;

                                // Runs only after a Yes answer, on the reference that was captured
                                // when the dialog opened.
                                new UnitReturnInstantlyCmd(unitRef).Execute();
                            });
                    }
                }
            }
        }

        #endregion
    }
}
