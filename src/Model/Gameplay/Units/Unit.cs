/*
 * A serializable record of a group sent from an owner toward a target user or location. It carries
 * a set of nullable state fields and payload fields. WaitArrival, StayInSector, MoveForward and
 * MoveBack clear every state field before setting one, and SetPayload clears every payload before
 * setting one. Update overwrites the unit with an incoming copy, raising arrival notifications
 * when a moving state disappears. The time properties derive arrival, departure, progress and
 * cancelability from whichever moving state is set, compared against AppModel.ServerTime.
 */
using System;
using System.Linq;
using Assets.Model.Common;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units.Payloads;
using Assets.Model.Gameplay.Units.States;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Units
{
    public class Unit : IUpdatable<Unit>
    {
        [Json("i")] public long UnitId;
        [Json("o")] public long OwnerUserId;
        /// <summary>
        /// A negative value encodes a location rather than a player; for example, -42 targets
        /// location 42 (see TargetLocationId).
        /// </summary>
        [Json("t")] public long TargetUserId;
        [Json("u")] public MapObjectTypeId TargetTypeId;

        /// <summary>
        /// A null state field means the unit is not in that state.
        /// </summary>
        [Json("sf")] public UnitStateMoving StateMovingForward;
        [Json("sb")] public UnitStateMoving StateMovingBack;
        [Json("ss")] public UnitStateInSector StateInTargetSector;
        [Json("sp")] public UnitStatePendingArrival StatePendingArrival;
        [Json("sr")] public UnitStatePendingDepartureBack StatePendingDepartureBack;
        [Json("sc")] public UnitStateCanceling StateCanceling;
        [Json("sa")] public UnitStateCancelationFailed StateCancelationFailed;

        [Json("pd")] public TradingPayload TradingPayload;
        [Json("po")] public TradingOfferPayload TradingOfferPayload;
        [Json("pt")] public TroopsPayload TroopsPayload;

        public Unit()
        {
        }

        public bool TargetIsLocation
        {
            get { return TargetUserId < 0; }
        }

        /// <summary>The id of the targeted map location, or null when the target is a player.</summary>
        public long? TargetLocationId
        {
            // Traces: TargetUserId -7 gives 7, 5 gives null, and 0 also gives null because
            // TargetIsLocation requires a value below zero.
            get { return TargetIsLocation ? -TargetUserId : (long?)null; }
        }

        public void Update(UserEditContext user, Unit other)
        {
            UnitId = other.UnitId;
            OwnerUserId = other.OwnerUserId;
            TargetUserId = other.TargetUserId;
            TargetTypeId = other.TargetTypeId;

            // These checks must run before the assignments below, because they compare the
            // previous states with the incoming ones. A forward move that was present and is now
            // absent triggers the arrival-at-target notice.
            if (StateMovingForward != null && other.StateMovingForward == null)
            {
                user.Notifications.UnitArrivedToTarget(this);
            }

            if (StateMovingBack != null && other.StateMovingBack == null)
            {
                user.Notifications.UnitArrivedToOwner(this);
            }

            StateMovingForward = other.StateMovingForward;
            StateMovingBack = other.StateMovingBack;
            StateInTargetSector = other.StateInTargetSector;
            StatePendingArrival = other.StatePendingArrival;
            StatePendingDepartureBack = other.StatePendingDepartureBack;
            StateCanceling = other.StateCanceling;
            StateCancelationFailed = other.StateCancelationFailed;

            TradingPayload = other.TradingPayload;
            TradingOfferPayload = other.TradingOfferPayload;
            TroopsPayload = other.TroopsPayload;

            // Enqueued on every call, whether or not any field actually changed.
            user.Units.OnUnitStateChanged.Enqueue(this);
        }

        /// <summary>
        /// Folds each field into the hash in a fixed order, using multiply-by-397 and XOR, with
        /// null fields contributing 0. Reordering these lines changes every hash value. The
        /// unchecked block lets the multiplication wrap instead of throwing in a checked build.
        /// </summary>
        public int CalcHash()
        {
            int hash = UnitId.GetHashCode();
            unchecked
            {
                hash = hash*397 ^ OwnerUserId.GetHashCode();
                hash = hash*397 ^ TargetUserId.GetHashCode();
                hash = hash * 397 ^ (int)TargetTypeId;

                hash = hash*397 ^ (StateMovingForward != null ? StateMovingForward.GetHashCode() : 0);
                hash = hash*397 ^ (StateMovingBack != null ? StateMovingBack.GetHashCode() : 0);
                hash = hash*397 ^ (StateInTargetSector != null ? StateInTargetSector.GetHashCode() : 0);
                hash = hash*397 ^ (StatePendingArrival != null ? StatePendingArrival.GetHashCode() : 0);
                hash = hash * 397 ^ (StatePendingDepartureBack != null ? StatePendingDepartureBack.GetHashCode() : 0);
                hash = hash * 397 ^ (StateCanceling != null ? StateCanceling.GetHashCode() : 0);
                hash = hash * 397 ^ (StateCancelationFailed != null ? StateCancelationFailed.GetHashCode() : 0);

                hash = hash*397 ^ (TradingPayload != null ? TradingPayload.GetHashCode() : 0);
                hash = hash*397 ^ (TradingOfferPayload != null ? TradingOfferPayload.GetHashCode() : 0);
                hash = hash*397 ^ (TroopsPayload != null ? TroopsPayload.GetHashCode() : 0);
            }
            return hash;
        }

        /// <summary>
        /// Clears only the state fields; payloads survive state transitions.
        /// </summary>
        void ResetState()
        {
            StateMovingForward = null;
            StateMovingBack = null;
            StateInTargetSector = null;
            StatePendingArrival = null;
            StatePendingDepartureBack = null;
            StateCanceling = null;
            StateCancelationFailed = null;
        }

        public void WaitArrival()
        {
            ResetState();
            StatePendingArrival = new UnitStatePendingArrival();
        }

        public void StayInSector()
        {
            ResetState();
            StateInTargetSector = new UnitStateInSector();
        }

        /// <summary>
        /// Arrival is departure plus the span; for example, departing at 12:00 with 30 minutes
        /// arrives at 12:30. HideInBunker is recorded only for the return trip.
        /// </summary>
        public void MoveBack(DateTime departureTime, TimeSpan timespan, bool hideInBunker = false)
        {
            ResetState();
            StateMovingBack = new UnitStateMoving
            {
                DepartureTime = departureTime,
                ArrivalTime = departureTime + timespan,
                HideInBunker = hideInBunker
            };
        }

        public void MoveForward(DateTime departureTime, TimeSpan timespan)
        {
            ResetState();
            StateMovingForward = new UnitStateMoving
            {
                DepartureTime = departureTime,
                ArrivalTime = departureTime + timespan,
            };
        }

        public void ResetPayloads()
        {
            TradingPayload = null;
            TradingOfferPayload = null;
            TroopsPayload = null;
        }

        /// <summary>
        /// Requires a current TroopsPayload, since old.Order is dereferenced. It keeps the existing
        /// Order and replaces the payload with a new object holding the summed troops.
        /// </summary>
        public void MergeTroopsPayload(TroopsPayload payload)
        {
            TroopsPayload old = TroopsPayload;
            TroopsPayload = new TroopsPayload
            {
                Order = old.Order, 
                Troops = Troops.Troops.AddTroops(old.Troops, payload.Troops)
            };
        }

        public void MergeTroopsPayload(Troops.Troops troops)
        {
            TroopsPayload old = TroopsPayload;

            // Adds into a Troops built from old.Troops, rather than calling AddTroops on
            // old.Troops itself.
            var troopsCopy = new Troops.Troops(old.Troops);
            troopsCopy.AddTroops(troops);

            TroopsPayload = new TroopsPayload
            {
                Order = old.Order,
                Troops = troopsCopy
            };
        }

        public void SetPayload(TradingPayload payload)
        {
            ResetPayloads();
            TradingPayload = payload;
        }

        public void SetPayload(TroopsPayload payload)
        {
            ResetPayloads();
            TroopsPayload = payload;
        }

        /// <summary>
        /// Replaces the trading payload with one that keeps only NumberOfCaravans and CaravanSpeed,
        /// dropping every other field. Requires TradingPayload to be set.
        /// </summary>
        public void FlushTradingPayload()
        {
            TradingPayload old = TradingPayload;
            TradingPayload = new TradingPayload
            {
                NumberOfCaravans = old.NumberOfCaravans,
                CaravanSpeed = old.CaravanSpeed
            };
        }

        /// <summary>
        /// When both moving states are set, the forward state takes precedence; the same holds for
        /// DepartureTime.
        /// </summary>
        public DateTime? ArrivalTime {
            get
            {
                if (StateMovingForward != null)
                    return StateMovingForward.ArrivalTime;

                if (StateMovingBack != null)
                    return StateMovingBack.ArrivalTime;

                return null;
            }
        }

        public DateTime? DepartureTime {
            get
            {
                if (StateMovingForward != null)
                    return StateMovingForward.DepartureTime;

                if (StateMovingBack != null)
                    return StateMovingBack.DepartureTime;

                return null;
            }
        }

        /// <summary>
        /// Returns a percentage of the trip elapsed. Example: departure 12:00, arrival 12:10 (600
        /// s), server time 12:04 gives 360 s left, so 100*(1-360/600) = 40. Once less than one
        /// whole second remains, the int cast yields 0 and the result is 100.
        /// </summary>
        public int? Progress {
            get {
                if (ArrivalTime == null || DepartureTime == null)
                    return null;

                DateTime serverTime = AppModel.ServerTime.UtcNow;
                if (serverTime > ArrivalTime.Value)
                {
                    return 100;
                }

                double leftTime = (ArrivalTime.Value - serverTime).TotalSeconds;
                if ((int)leftTime == 0)
                {
                    return 100;
                }

                double totalTime = (ArrivalTime.Value - DepartureTime.Value).TotalSeconds;
                return (int)(100*(1.0 - leftTime/totalTime));
            }
        }

        /// <summary>
        /// Becomes negative once the server time passes the arrival time.
        /// </summary>
        public TimeSpan? LeftTime
        {
            get {
                if (ArrivalTime == null)
                    return null;

                return ArrivalTime.Value - AppModel.ServerTime.UtcNow;
            }
        }

        /// <summary>
        /// True only during the first minute after a forward departure, by server clock. Example:
        /// departed 12:00:00, now 12:00:59 gives true; now 12:01:00 gives false.
        /// </summary>
        public bool IsCancelable
        {
            get
            {
                if (StateMovingForward == null)
                    return false;

                TimeSpan cancelPeriod = TimeSpan.FromMinutes(1);
                return AppModel.ServerTime.UtcNow - StateMovingForward.DepartureTime < cancelPeriod;
            }
        }
    }
}
