/*
 * Keeps one row of an action panel up to date for one group of moving units, fixed at
 * construction: the player's own outgoing units, own incoming units, enemies on the move, or
 * allied support arriving. Refresh asks the unit list for that group, picks the unit with the
 * least time left, stores it in _nearestUnit and _currentUnit, sets the badge counters and the
 * order kind, and then calls RefreshOnNormalized. RefreshOnNormalized fills progress, time text
 * and the available action from those two stored fields, so it depends on a prior Refresh. The
 * click handlers read _currentUnit and lead, through dialogs, forms or popups, to boost,
 * instant-return or cancel commands.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Common.Settings;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Gameplay.Map;
using Assets.Model.Base.Gameplay.Shop.BlackMarket;
using Assets.Model.Gameplay.Shop.BlackMarket;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Base.Forms.CommandCenter;
using Assets.ViewModel.Forms.CommandCenter;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Controls.ActionPanel.Items
{
    public class ActionPanelTrackingItemContext : RefreshableContext
    {
        /// <summary>
        /// Chooses which units the row follows; Refresh turns each value into a state filter and an
        /// owner filter, and the constructor picks the localized title from it.
        /// </summary>
        public enum States
        {
            FromSector,
            ToSector,
            Enemies,
            Support
        }

        /// <summary>
        /// Published through UnitOrder as an int; Refresh picks one from the nearest unit's
        /// payload.
        /// </summary>
        private enum UnitOrders
        {
            Attack,
            Occupation,
            Intelligence,
            Reinforcement,
            TradingSupport,
            TroopsReturn
        }

        /// <summary>
        /// Published through ActionType as an int and chosen by GetActionType; OnBoostButtonClick
        /// acts only on the two boost values.
        /// </summary>
        private enum ActionTypes
        {
            None,
            Cancel,
            BoostWithItems,
            BoostWithCrystals,
            Back,
        }

        /// <summary>
        /// Only the FromSector row works this out from its moving attacks; every other row sets
        /// OnlyReinforcement.
        /// </summary>
        public enum UnitsFromSectorConsistType
        {
            OnlyReinforcement,
            ReinforcementAndAttack
        }

        private readonly ActionPanelTrackingItemContext.States _state;
        /// <summary>
        /// Reference to the nearest unit, rebuilt on every Refresh even when no unit was found;
        /// RefreshOnNormalized and all click handlers read it.
        /// </summary>
        private UserRef<Unit> _currentUnit;
        /// <summary>
        /// Assigned only in Subscribe, and only when the sector has a command centre;
        /// OnCommandCenterOpenClick checks it.
        /// </summary>
        private UserRef<SceneObject> _commandCenterRef;
        /// <summary>
        /// Unit object from the last Refresh; GetActionType reads this snapshot while progress and
        /// time are read again through _currentUnit.
        /// </summary>
        private Unit _nearestUnit;

        public readonly IntProperty State = new IntProperty();
        public readonly IntProperty ActionType = new IntProperty();
        public readonly BoolProperty NoUnits = new BoolProperty();
        public readonly IntProperty UnitOrder = new IntProperty();

        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty MainBadgeText = new StringProperty();
        public readonly StringProperty IntelligenceBadgeText = new StringProperty();
        public readonly StringProperty CaravansBadgeText = new StringProperty();
        public readonly IntProperty UnitsFromSectorTypeId = new IntProperty();
        public readonly FloatProperty Progress = new FloatProperty();
        public readonly StringProperty TimeLeft = new StringProperty();
        public readonly BoolProperty ShowButton = new BoolProperty();
        public readonly IntProperty BoostCost = new IntProperty();

        /// <summary>
        /// Three-second margin: actions on a forward move are offered only while arrival is more
        /// than this far off, and the Back popup deadline is moved earlier by the same amount.
        /// </summary>
        private readonly TimeSpan _safeEndTime = TimeSpan.FromSeconds(3);

        public ActionPanelTrackingItemContext(ActionPanelTrackingItemContext.States state)
        {
            _state = state;
            // The int copy lets the view pick its layout from the row type.
            State.Set((int)_state);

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

        /// <summary>
        /// Typed access to ActionType; setting it publishes the new value to the view.
        /// </summary>
        private ActionTypes Action
        {
            get { return (ActionTypes)ActionType.Value; }
            set { ActionType.Set((int)value); }
        }

        //___________________________________________________________________________________________________________________________________________________________
        // Refresh
        //___________________________________________________________________________________________________________________________________________________________

        protected override void RefreshFake()
        {
            // Fixed sample values for showing the layout without user data, e.g. a half-filled bar
            // from Progress 0.5.
            ActionType.Set((int)ActionTypes.None);
            Name.Set("Worker 1");
            MainBadgeText.Set(string.Empty);
            IntelligenceBadgeText.Set(string.Empty);
            CaravansBadgeText.Set(string.Empty);
            Progress.Set(0.5f);
            TimeLeft.Set("12м. 33с.");
            BoostCost.Set(1500);
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized();

            // Adding, removing or changing the state of any unit changes which unit is nearest, so
            // these events trigger a refresh.
            Subscriber.Enable<Unit>(user.Units.OnUnitAdded);
            Subscriber.Enable<Unit>(user.Units.OnUnitRemoved);
            Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);

            // The command centre is looked up once, when subscribing; if the sector has none,
            // _commandCenterRef is not assigned.
            SceneObject buildingInCenterSector = user.Sector.GetBuildingsByType(SceneObjectTypeId.CommandCentre).FirstOrDefault();
            if (buildingInCenterSector != null)
            {
                _commandCenterRef = new UserRef<SceneObject>(user, buildingInCenterSector);
            }
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // With no tracked unit the bar, time text and action are cleared; BoostCost and
            // ShowButton keep their previous values.
            if (_currentUnit.IsNull)
            {
                Progress.Set(0.0f);
                TimeLeft.Set(string.Empty);
                Action = ActionTypes.None;
                return;
            }

            Unit unit = _currentUnit.Get(user);
            // The unit's progress is on a 0 to 100 scale and the bar uses 0 to 1, e.g. 40 becomes
            // 0.4; a missing value shows an empty bar.
            Progress.Set(unit.Progress.HasValue ? unit.Progress.Value / 100.0f : 0.0f);
            TimeLeft.Set(unit.LeftTime.HasValue ? FormatHelper.GetDateTimeString(unit.LeftTime.Value, DateFormatModes.Short, true, false, false, false) : string.Empty);
            // The button is shown while any remaining time is left, measured in total
            // milliseconds.
            ShowButton.Set(unit.LeftTime.HasValue && unit.LeftTime.Value.TotalMilliseconds > 0);

            // Uses the unit object from the last Refresh, not the one just read through
            // _currentUnit.
            Action = GetActionType(user, _nearestUnit);

            // The crystal price is only looked up when that action applies; otherwise BoostCost
            // keeps what it had, or the 0 set in Refresh.
            if (Action == ActionTypes.BoostWithCrystals)
            {
                BoostCost.Set((int)user.Shop.GetInstantUnitReturnPrice(_currentUnit.Get(user)).GoldMoney);
            }
        }

        protected override void Refresh(UserReadContext user)
        {
            // These Any values stay only if _state matches no case.
            UnitFilterStateId unitState = UnitFilterStateId.Any;
            UnitFilterOwnerId unitOwner = UnitFilterOwnerId.Any;

            switch (_state)
            {
                case States.FromSector:
                    unitState = UnitFilterStateId.Outgoing;
                    unitOwner = UnitFilterOwnerId.ThisUser;
                    break;

                case States.ToSector:
                    unitState = UnitFilterStateId.Incoming;
                    unitOwner = UnitFilterOwnerId.ThisUser;
                    break;

                case States.Enemies:
                    unitState = UnitFilterStateId.Moving;
                    unitOwner = UnitFilterOwnerId.Enemy;
                    break;

                case States.Support:
                    unitState = UnitFilterStateId.Incoming;
                    unitOwner = UnitFilterOwnerId.Ally;
                    break;
            }

            // The Enemies row also limits the list to units owned by other users.
            List<Unit> processedUnits = user.Units.GetUnits(_state == States.Enemies ? UnitFilterTypeId.OwnedByExnternalUsers : UnitFilterTypeId.Any, unitState, unitOwner, TroopsOrderId.All);

            // Linear search for the least remaining time: entries that are null or have no
            // LeftTime are skipped, the first timed unit is taken as it is, and later ones replace
            // it only when strictly shorter, so ties keep the earlier unit. E.g. times 5m, none,
            // 2m pick the 2m unit.
            TimeSpan minimumLeftTime = new TimeSpan();
            _nearestUnit = null;

            for (int i = 0; i < processedUnits.Count; i++)
            {
                Unit unit = processedUnits[i];
                if (unit == null)
                {
                    continue;
                }

                bool leftTimeExist = unit.LeftTime.HasValue;
                bool isNewMinimumTimeLeft = _nearestUnit == null || unit.LeftTime < minimumLeftTime;

                if (!leftTimeExist || !isNewMinimumTimeLeft)
                {
                    continue;
                }

                minimumLeftTime = unit.LeftTime.Value;
                _nearestUnit = unit;
            }

            // Built even when _nearestUnit is null, so the click handlers and RefreshOnNormalized
            // must check IsNull first.
            _currentUnit = new UserRef<Unit>(user, _nearestUnit);

            SetBadges(user, processedUnits);
            NoUnits.Set(_nearestUnit == null);

            // The price is cleared when there is no unit, or when the player's own unit is moving
            // forward, a case in which GetActionType never returns BoostWithCrystals.
            if (_nearestUnit == null ||
                (_nearestUnit.StateMovingForward != null && _nearestUnit.OwnerUserId == AppModel.UserId))
            {
                BoostCost.Set(0);
            }

            if (_nearestUnit != null)
            {
                // Order of checks: a trading payload wins, then a unit moving back or sent with a
                // Return order, then the troops order itself; any other order leaves UnitOrder as
                // it was.
                if (_nearestUnit.TradingPayload != null)
                {
                    UnitOrder.Set((int)UnitOrders.TradingSupport);
                }
                else if (_nearestUnit.TroopsPayload != null)
                {
                    if (_nearestUnit.StateMovingBack != null || _nearestUnit.TroopsPayload.Order == TroopsOrderId.Return)
                    {
                        UnitOrder.Set((int)UnitOrders.TroopsReturn);
                    }
                    else
                    {
                        switch (_nearestUnit.TroopsPayload.Order)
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

                // Called only when a unit exists; with none, progress, time and action are not
                // reset by this pass.
                RefreshOnNormalized(user);
            }
        }

        /// <summary>
        /// Steps in order: no unit, a cancelling move or another owner give None; a forward move
        /// more than the safe margin from arrival may give Cancel, Back or BoostWithItems; a
        /// non-cancelling move back toward a nonzero target user gives one of the two boost types;
        /// anything else gives None.
        /// </summary>
        private ActionTypes GetActionType(UserReadContext user, Unit nearestUnit)
        {
            if (nearestUnit == null)
            {
                return ActionTypes.None;
            }

            // Arrival is taken from the forward move, or else from the move back; with neither,
            // DateTime's default value makes the time check below false.
            DateTime arrivalTime = nearestUnit.StateMovingForward != null ? nearestUnit.StateMovingForward.ArrivalTime : nearestUnit.StateMovingBack != null ? nearestUnit.StateMovingBack.ArrivalTime : new DateTime();
            bool isCanceled = nearestUnit.StateMovingForward != null ? nearestUnit.StateMovingForward.Canceling : nearestUnit.StateMovingBack != null && nearestUnit.StateMovingBack.Canceling;
            // E.g. arrival 10 s away gives 10 s > 3 s, so actions are offered; 2 s away gives
            // false.
            bool actionsAvailableByTime = arrivalTime - AppModel.ServerTime.UtcNow > _safeEndTime;

            if (isCanceled || nearestUnit.OwnerUserId != AppModel.UserId)
            {
                return ActionTypes.None;
            }

            if (nearestUnit.StateMovingForward != null && nearestUnit.OwnerUserId == AppModel.UserId && actionsAvailableByTime)
            {
                bool isMovingCancelable = user.Units.IsCancelable(nearestUnit.UnitId);
                UnitSettings unitSettings = AppModel.Settings.Features.Unit;
                bool isTransporting = nearestUnit.TradingPayload != null;
                // True while the time since departure is still shorter than the configured
                // cancellation period.
                bool isMovingCancelationExpired = AppModel.ServerTime.UtcNow - nearestUnit.StateMovingForward.DepartureTime < AppModel.Settings.Features.Unit.CancelationPeriod;
                bool isCancelingRestricted = isTransporting && unitSettings.TradingCancelationForItemOnly;

                // Within that period and not held back by the trading rule, Cancel; otherwise Back
                // if the move can still be cancelled; otherwise items boost only for non-trading
                // units while the cancel feature is off, else None.
                if (isMovingCancelable && isMovingCancelationExpired && !isCancelingRestricted)
                {
                    return ActionTypes.Cancel;
                }

                if (isMovingCancelable)
                {
                    return ActionTypes.Back;
                }

                if (isTransporting == false && AppModel.Settings.Features.CancelUnitEnabled == false)
                {
                    return ActionTypes.BoostWithItems;
                }
            }
            else if (nearestUnit.StateMovingBack != null && nearestUnit.StateMovingBack.Canceling == false && nearestUnit.TargetUserId != 0)
            {
                // This branch does not check the safe margin; it keeps only speed-boost items that
                // take off a positive number of seconds.
                IEnumerable<BlackMarketItem> speedBoostItems = StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[InventoryItemTypeId.SpeedBoost].Where(item => item.BoostData.TimeSeconds > 0);

                // Items are offered if the player has bought at least one of those item types;
                // otherwise the boost is paid in crystals.
                return speedBoostItems.Any(itemType => user.BlackMarket.BoughtItems.FirstOrDefault(item => itemType.Id == (int)item.TypeId) != null) ? ActionTypes.BoostWithItems : ActionTypes.BoostWithCrystals;
            }

            return ActionTypes.None;
        }

        /// <summary>
        /// Badge text per row: FromSector shows used/limit pairs, e.g. 2 moving attacks with a
        /// limit of 5 gives "2/5"; Support shows plain counts; other rows show the size of the
        /// list. In Support and other rows, a count of zero shows an empty badge.
        /// </summary>
        private void SetBadges(UserReadContext user, ICollection<Unit> processedUnits)
        {
            switch (_state)
            {
                case States.FromSector:
                    List<Unit> movingAttacks = user.Units.GetMovingAttacks().ToList();
                    MovingUnitCount movingUnitCount = user.Technologies.GetMovingUnitCountLimit();
                    MainBadgeText.Set(string.Format("{0}/{1}", movingAttacks.Count, movingUnitCount.AttackCount));
                    IntelligenceBadgeText.Set(string.Format("{0}/{1}", user.Units.GetMovingReconCount(), movingUnitCount.ReconCount));
                    CaravansBadgeText.Set(string.Format("{0}/{1}", user.Units.GetMovingCaravansCount(), movingUnitCount.CaravansCount));
                    UnitsFromSectorTypeId.Set((int)GetUnitsConsistType(movingAttacks));
                    break;
                case States.Support:
                    int reinforcementCount = user.Units.GetMovingReinforcementCount();
                    int externalCaravansCount = user.Units.GetForeignCaravansCount();
                    MainBadgeText.Set(reinforcementCount > 0 ? reinforcementCount.ToString(CultureInfo.InvariantCulture) : string.Empty);
                    IntelligenceBadgeText.Set(string.Empty);
                    CaravansBadgeText.Set(externalCaravansCount > 0 ? externalCaravansCount.ToString(CultureInfo.InvariantCulture) : string.Empty);
                    UnitsFromSectorTypeId.Set((int)UnitsFromSectorConsistType.OnlyReinforcement);
                    break;
                default:
                    MainBadgeText.Set(processedUnits.Count > 0 ? processedUnits.Count.ToString(CultureInfo.InvariantCulture) : string.Empty);
                    IntelligenceBadgeText.Set(string.Empty);
                    CaravansBadgeText.Set(string.Empty);
                    UnitsFromSectorTypeId.Set((int)UnitsFromSectorConsistType.OnlyReinforcement);
                    break;
            }
        }

        private UnitsFromSectorConsistType GetUnitsConsistType(IEnumerable<Unit> units)
        {
            // Any troops unit whose order is not Reinforcement makes it a mixed group; an empty
            // list gives OnlyReinforcement.
            var isConsistOfArmyUnit = units.Any(u => u.TroopsPayload != null && u.TroopsPayload.Order != TroopsOrderId.Reinforcement);
            return isConsistOfArmyUnit ? UnitsFromSectorConsistType.ReinforcementAndAttack : UnitsFromSectorConsistType.OnlyReinforcement;
        }

        //___________________________________________________________________________________________________________________________________________________________
        // Boost
        //___________________________________________________________________________________________________________________________________________________________

        private void BoostMoving(bool withItems)
        {
            // The read context is closed before any dialog or form opens; only the two flags are
            // carried out of it.
            if (withItems)
            {
                bool fromSector;
                bool boughtSendingTroopsBoostExist;
                using (UserReadContext user = AppModel.ReadUser())
                {
                    Unit nearestUnit = _currentUnit.Get(user);
                    fromSector = nearestUnit.StateMovingForward != null;
                    boughtSendingTroopsBoostExist = user.BlackMarket.BoughtSendingTroopsBoostExist();
                }

                // A forward move needs a bought sending-troops boost; without one, the player is
                // offered the Boosts tab of the black market instead of the boost form.
                if (fromSector && boughtSendingTroopsBoostExist == false)
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-unitMovingProgressControl-boostSendingTroopsDoesNotExist"), DialogResult.Ok, true, result =>
                    {
                        if (result == DialogResult.Ok)
                        {
                            AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(Categories.Boosts));
                        }
                    }, customButtonNames: Localizer.Instance.Localize("forms-boost-buyBoosts"));
                }
                else
                {
                    AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_currentUnit));
                }
            }
            else
            {
                // The crystal price is worked out again at click time rather than taken from
                // BoostCost.
                using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
                {
                    UserRef<Unit> pricedUnit = _currentUnit;
                    Resources boostCost = user.Shop.GetInstantUnitReturnPrice(pricedUnit.Get(user));
                    if (MiniBankHelper.CheckAndOpen(boostCost))
                    {
                        // Confirmation appears only when CheckAndOpen returns true, and shows the
                        // gold part of the price as a whole number.
                        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-actionPanel-tracking-boostAlert", (int)boostCost.GoldMoney), DialogResult.Yes | DialogResult.No, customAction: result =>
                        {
                            if (result == DialogResult.Yes)
                            {
                                // The command takes the reference of the unit priced above, so it
                                // acts on that unit as it is when confirmed.
                                new UnitReturnInstantlyCmd(pricedUnit).Execute();
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless both a tracked unit and a command centre are known; otherwise opens
        /// the command centre on its moving-units tab.
        /// </summary>
        public void OnCommandCenterOpenClick()
        {
            if (_currentUnit.IsNull || _commandCenterRef.IsNull)
            {
                return;
            }

            AppViewModel.Forms.Open(FormType.CommandCenter, new CommandCenterContext.State { TabToOpen = CommandCenterContext.Tab.MovingUnits });
        }

        /// <summary>
        /// Cancel and Back have their own handlers; other action values do nothing here.
        /// </summary>
        public void OnBoostButtonClick()
        {
            switch (Action)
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
            // Taken before the dialog so the confirmation cancels the unit shown at click time,
            // even if a later Refresh replaces _currentUnit.
            UserRef<Unit> cancelledUnit = _currentUnit;
            using (UserReadContext user = AppModel.ReadUser())
            {
                Unit unit = _currentUnit.Get(user);
                // Trading units get their own warning text.
                message = unit.TradingPayload == null ? "controls-actionPanel-tracking-cancelAlert" : "controls-actionPanel-tracking-cancelTradingUnit";
            }

            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize(message), DialogResult.Yes | DialogResult.No, customAction: result =>
            {
                // Stops if the player did not confirm, the app is no longer active, or no unit is
                // tracked any more.
                if (result != DialogResult.Yes || AppModel.IsActive == false || _currentUnit.IsNull)
                {
                    return;
                }

                // Cleared at once so the row stops offering the action before the next refresh.
                Action = ActionTypes.None;
                CancelUnit(cancelledUnit);
            });
        }

        public void OnBackButtonClick()
        {
            string message;
            DateTime? unitEndTime = null;
            UserRef<Unit> cancelledUnit = _currentUnit;
            using (UserReadContext user = AppModel.ReadUser())
            {
                Unit unit = _currentUnit.Get(user);
                // No popup while the unit is waiting to arrive or to leave on its way back.
                if (unit.StatePendingArrival != null || unit.StatePendingDepartureBack != null)
                {
                    return;
                }

                if (unit.LeftTime.HasValue)
                {
                    // Absolute end time: server now plus time left; it stays null when the unit
                    // has no time left value.
                    unitEndTime = AppModel.ServerTime.UtcNow + unit.LeftTime.Value;
                }

                message = unit.TradingPayload == null ? "controls-actionPanel-tracking-cancelAlert" : "controls-actionPanel-tracking-cancelTradingUnit";
            }

            // The deadline is the end time minus the 3-second margin, and stays null when the end
            // time is null.
            AppViewModel.Popups.Open(PopupType.UseItemConfirmation, new UseItemConfirmationContext.State
            {
                Deadline = unitEndTime - _safeEndTime,
                BlackMarketItemId = (int)InventoryItemId.CancelUnit,
                Header = Localizer.Instance.Localize(message),
                Description = Localizer.Instance.Localize("popups-useItemConfirmationPopup-cancelUnitItemDescription"),
                UseItemAction = () =>
                {
                    Action = ActionTypes.None;
                    CancelUnit(cancelledUnit, (int)InventoryItemId.CancelUnit);
                }
            });
        }

        /// <summary>
        /// A null item id sends a plain cancel; Back passes the CancelUnit item id so the item is
        /// used for it.
        /// </summary>
        private void CancelUnit(UserRef<Unit> unit, int? blackMarketItemId = null)
        {
            if (unit.IsNull)
            {
                return;
            }

            new UnitCancelCmd(unit, blackMarketItemId).Execute();
        }
    }
}
