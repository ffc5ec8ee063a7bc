/*
 * Reads a moving unit's state objects and payloads to derive a state value, a pending-state
 * localization key and an order index. Each method tests the unit's state fields in a fixed order,
 * so when several are set, the earliest check decides.
 */
using System;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Units;

namespace Assets.Model.Base.Common.Misc
{
    public static class UnitHelper
    {
        public enum UnitState
        {
            StateMovingForward,
            StateMovingBack,
            UnitStateInSector,
            UnitStatePendingArrival,
            UnitStatePendingDepartureBack,
            UnitStateCanceling,
            UnitStateCancelationFailed
        }

        /// <summary>
        /// The first non-null state in the order listed wins. If no state field is set, the result
        /// is UnitStateCanceling, the same as when StateCanceling itself is set.
        /// </summary>
        public static UnitHelper.UnitState GetUnitState(Unit unit)
        {
            if (unit.StateMovingForward != null)
                return UnitHelper.UnitState.StateMovingForward;

            if (unit.StateMovingBack != null)
                return UnitHelper.UnitState.StateMovingBack;

            if (unit.StateInTargetSector != null)
                return UnitHelper.UnitState.UnitStateInSector;

            if (unit.StatePendingArrival != null)
                return UnitHelper.UnitState.UnitStatePendingArrival;

            if (unit.StatePendingDepartureBack != null)
                return UnitHelper.UnitState.UnitStatePendingDepartureBack;

            if (unit.StateCanceling != null)
                return UnitHelper.UnitState.UnitStateCanceling;

            return (unit.StateCancelationFailed != null ? UnitHelper.UnitState.UnitStateCancelationFailed : UnitHelper.UnitState.UnitStateCanceling);
        }

        /// <summary>
        /// Pending arrival takes precedence over pending departure back; any other state gives
        /// string.Empty.
        /// </summary>
        public static string GetMovingUnitPendingStateTitle(Unit unit)
        {
            if (unit.StatePendingArrival != null)
            {
                return "forms-commandCenter-movingUnits-pendingArrival";
            }

            if (unit.StatePendingDepartureBack != null)
            {
                return "forms-commandCenter-movingUnits-pendingDepartureBack";
            }

            return string.Empty;
        }

        /// <summary>
        /// Returning units are checked first: a trading payload gives 6, otherwise TargetUserId 0
        /// gives 2 and any other target gives 4. Other units use their troop order through
        /// GetOrderIdIndex, then a trading payload gives 6. A unit with neither payload that is not
        /// moving back throws.
        /// </summary>
        public static int GetUnitOrderIdIndex(Unit unit)
        {
            if (unit.StateMovingBack != null)
            {
                if (unit.TradingPayload != null)
                {
                    return 6;
                }

                return (unit.TargetUserId == 0L) ? 2 : 4;
            }

            if (unit.TroopsPayload != null)
            {
                var troopsPayload = unit.TroopsPayload;
                return GetOrderIdIndex(troopsPayload.Order);
            }

            if (unit.TradingPayload != null)
            {
                return 6;
            }

            throw new Exception("MovingUnit: OrderId wasn't defined");
        }

        /// <summary>
        /// Index 0 covers both Robbery and any order not listed here; the 6 used for trading lies
        /// outside this method's 0 to 5 range.
        /// </summary>
        public static int GetOrderIdIndex(TroopsOrderId orderId)
        {
            switch (orderId)
            {
                case TroopsOrderId.Robbery:
                    return 0;
                case TroopsOrderId.Occupation:
                    return 1;
                case TroopsOrderId.Reinforcement:
                    return 2;
                case TroopsOrderId.Intelligence:
                    return 3;
                case TroopsOrderId.Return:
                    return 4;
                case TroopsOrderId.Bunker:
                    return 5;
                default:
                    return 0;
            }
        }
    }
}
