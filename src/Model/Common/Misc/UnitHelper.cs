/*
 * Classifies a moving unit for display from which of its state objects is set and from its
 * payloads. GetUnitState and GetMovingUnitPendingStateTitle test the state fields in a fixed
 * priority order, so when several are set the earlier check wins. GetUnitOrderIdIndex produces the
 * same 0–6 index range that GetOrderIdIndex gives for troop orders, with 6 used for trading.
 */
using System;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Troops;

namespace Assets.Model.Common.Misc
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
		/// The checks run in declaration order. When no state is set, and also when only
		/// StateCanceling is missing, the result is UnitStateCanceling unless
		/// StateCancelationFailed is set.
		/// </summary>
		public static UnitState GetUnitState(Unit unit)
		{
			if (unit.StateMovingForward != null)
				return UnitState.StateMovingForward;

			if (unit.StateMovingBack != null)
				return UnitState.StateMovingBack;

			if (unit.StateInTargetSector != null)
				return UnitState.UnitStateInSector;

			if (unit.StatePendingArrival != null)
				return UnitState.UnitStatePendingArrival;

			if (unit.StatePendingDepartureBack != null)
				return UnitState.UnitStatePendingDepartureBack;

			if (unit.StateCanceling != null)
				return UnitState.UnitStateCanceling;

			return unit.StateCancelationFailed != null ? UnitState.UnitStateCancelationFailed : UnitState.UnitStateCanceling;
		}

		/// <summary>
		/// Arrival is checked first. The result is an empty string when neither pending state is
		/// set.
		/// </summary>
		public static string GetMovingUnitPendingStateTitle(Unit unit)
		{
			var data = string.Empty;

			if (unit.StatePendingArrival != null)
			{
				data = "forms-commandCenter-movingUnits-pendingArrival";
			}
			else if (unit.StatePendingDepartureBack != null)
			{
				data = "forms-commandCenter-movingUnits-pendingDepartureBack";
			}

			return data;
		}

		public static int GetUnitOrderIdIndex(Unit unit)
		{
			if (unit.StateMovingBack != null)
			{
				// Returning units reuse the Reinforcement (2) and Return (4) indices. For example,
				// a unit moving back with no trading payload and TargetUserId 7 gives 4.
				return unit.TradingPayload != null ? 6 : (unit.TargetUserId == 0 ? 2 : 4);
			}

			if (unit.TroopsPayload != null)
			{
				return GetOrderIdIndex(unit.TroopsPayload.Order);
			}

			if (unit.TradingPayload != null)
			{
				return 6;
			}
			
			// A unit that is not moving back and has no payload has no index.
			throw new Exception("MovingUnit: OrderId wasn't defined");
		}
		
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
				// Unknown orders share index 0 with Robbery.
				default:
					return 0;	
			}
		}
	}
}
