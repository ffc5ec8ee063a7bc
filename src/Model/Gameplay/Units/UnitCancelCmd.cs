/*
 * A user command that cancels an owned unit moving forward, optionally spending a black-market
 * item so the one-minute cancel window does not apply. The constructor stores the unit reference
 * and puts the unit id and item id into Input. Validate rejects missing units, trading-offer
 * units, units not moving forward, units already canceling, absent items and expired windows.
 * PreEdit and Undo mirror each other on the same condition: raid-location or bunker-order units
 * are unloaded and removed, or restored; any other unit has its forward state's Canceling flag set
 * or cleared. Edit records statistics and then runs the refresh step, which may withdraw the
 * robbery-available local notification.
 */
using System.Linq;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Units
{
    public class UnitCancelCmd : UserEditCmd<UnitCancelCmd.Input, Void>
    {
        /// <summary>
        /// A reference resolved afresh against whichever context each step receives.
        /// </summary>
        private UserRef<Unit> _unit;

        /// <param name="blackMarketItemId">The cancel-unit item spent on it, if any; with an item the
        /// cancel period does not apply.</param>
        public UnitCancelCmd(UserRef<Unit> unit, int? blackMarketItemId = null)
        {
            EventCategory = EventCategory.Units;
            _unit = unit;

            // The unit id is read once here, when the command is built.
            using (UserReadContext userContext = AppModel.ReadUserOrUseCurrent())
            {
                Init("CancelUnit", new Input
                {
                    UnitId = unit.Get(userContext).UnitId,
                    BlackMarketItemId = blackMarketItemId
                });
            }
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            // SingleOrDefault throws if more than one unit matches the id and owner.
            Unit unit = user.Units.Get().SingleOrDefault(u => u.UnitId == input.UnitId && u.OwnerUserId == user.Id);
            if (unit == null)
            {
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Unit not found");
            }
            // Rejected only when both trading payloads are present at once.
            if (unit.TradingPayload != null && unit.TradingOfferPayload != null)
            {
                throw new ClientLogicException(ErrorCode.Cancel_CouldNotCancelTradingOfferUnit, "Could not cancel trading offer unit");
            }
            if (unit.StateMovingForward == null)
            {
                throw new ClientLogicException(ErrorCode.Cancel_CouldCancelMovingForwardUnitOnly, "Could cancel moving forward unit only");
            }
            if (unit.StateMovingForward.Canceling)
            {
                throw new ClientLogicException(ErrorCode.Cancel_CancelAlreadyInProgress, "Cancelation is already in progress");
            }
            // The item check comes before the period check. When an item is given, IsCancelable is
            // never consulted.
            if (input.BlackMarketItemId != null && !user.BlackMarket.HasItems(input.BlackMarketItemId.Value))
            {
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "No item to cancel the unit");
            }
            if (input.BlackMarketItemId == null && !unit.IsCancelable)
            {
                throw new ClientLogicException(ErrorCode.Cancel_CancellationPeriodIsOver, "Cancelation period is over");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            if (input.BlackMarketItemId != null)
            {
                user.BlackMarket.RemoveItems(input.BlackMarketItemId.Value);
            }
            Unit unit = _unit.Get(user);
            // && binds tighter than ||, so this reads: raid location, or (a troops payload with
            // bunker order).
            if (unit.TargetTypeId == MapObjectTypeId.RaidLocation
                || unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Bunker)
            {
                // Unload runs before Remove; Undo reverses them with Load then Add.
                user.Units.Unload(unit);
                user.Units.Remove(unit);
            }
            else
            {
                unit.StateMovingForward.Canceling = true;
                user.Units.OnUnitStateChanged.Enqueue(unit);
            }
        }

        protected override void Edit(UserEditContext user, Input input, Void output)
        {
            Unit unit = _unit.Get(user);

            // Counts only reinforcements sent to a player: a user-or-location target whose id is
            // not a negative location id.
            if ((unit.TargetTypeId != MapObjectTypeId.RaidLocation
                  && unit.TroopsPayload != null
                  && unit.TroopsPayload.Order == TroopsOrderId.Reinforcement
                  && unit.TargetTypeId == MapObjectTypeId.UserOrLocation
                  && !unit.TargetIsLocation))
            {
                user.Stats.ReinforcementCanceled(unit.TroopsPayload.Troops);
            }

            if(unit.TradingPayload != null)
            {
                user.Stats.CaravanCanceled();
            }

            // Edit ends with the refresh step, so both entry points share the robbery-notification
            // logic.
            EditOnFullUserRefresh(user, input, output);
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Void output)
        {
            Unit unit = _unit.Get(user);
            // Fires for a robbery order not aimed at a raid location when FindOccupantUnit finds
            // nothing for the target.
            if (unit.TroopsPayload != null &&
                unit.TroopsPayload.Order == TroopsOrderId.Robbery &&
                unit.TargetTypeId != MapObjectTypeId.RaidLocation &&
                user.Units.FindOccupantUnit(unit.TargetUserId) == null)
            {
                AppModel.LocalNotifications.CancelRobberyAvailable();
            }
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            if (input.BlackMarketItemId != null)
            {
                user.BlackMarket.AddItems(input.BlackMarketItemId.Value);
            }
            Unit unit = _unit.Get(user);
            // Must stay identical to the PreEdit condition so Undo takes the mirror branch.
            if (unit.TargetTypeId == MapObjectTypeId.RaidLocation
                || unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Bunker)
            {
                // Reloads with null troops.
                user.Units.Load(unit, (Troops.Troops) null);
                user.Units.Add(unit);
            }
            else
            {
                unit.StateMovingForward.Canceling = false;
                user.Units.OnUnitStateChanged.Enqueue(unit);
            }
        }

        public class Input
        {
            [Json("i")] public long UnitId;
            [Json("b")] public int? BlackMarketItemId;
        }
    }
}
