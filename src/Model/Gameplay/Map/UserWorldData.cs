/*
 * Keeps one user's world-map state: the user's units plus robbery, caravan and trading counters
 * and dates, stored under short JSON keys. Update merges a newer copy into this one, replacing
 * scalars, reconciling the unit list by id while queuing unit events on the edit context, and then
 * syncing the robbery notification. CalcHash reduces the same state to one int. GetNextEvent
 * weighs robbery availability against unit arrivals to return the earliest event due by a given
 * time.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Common;
using Assets.Model.Gameplay.Alliances;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Normalization;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Users.Data;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Map
{
    public class UserWorldData : INormalizable, IUpdatable<UserWorldData>
    {
        /// <summary>
        /// Units whose movement states GetNextEvent scans for arrivals; Update reconciles this list
        /// by UnitId rather than replacing it.
        /// </summary>
        [Json("u")]
        public List<Unit> Units;

        [Json("c")]
        public DateTime LastDateVipRobCounterAdded;

        [Json("i")]
        public long LastUnitId;

        [Json("r")]
        public int RobberyCounter;

        [Json("z")]
        public bool WasUserCheatGrabFixed;

        /// <summary>
        /// While set, Update schedules a local notification for it, and GetNextEvent reports a
        /// robbery once this date is at or before the queried time; null cancels the notification.
        /// </summary>
        [Json("d")]
        public DateTime? NextAvailableRobberyDate;

        [Json("x")]
        public int DrawingCaravansSentToday;

        [Json("y")]
        public int ResourceCaravansSentToday;

        [Json("f")]
        public List<UserResourceFlow> ResourcesFlow;

        [Json("g")]
        public Resources IncomingResourcesToday;

        [Json("o")]
        public int IncomingDrawingsToday;

        [Json("t")]
        public DateTime? LastIncomingCaravansDate;

        [Json("a")]
        public int TradingOffersToday;

        [Json("n")]
        public double TradingCapacityToday;

        [Json("e")]
        public DateTime? TradingOfferDate;

        [Json("b")]
        public bool? CanNotBeAttacked;

        [Json("j")]
        public DateTime? LastSectorRobberyDate;

        [Json("q")]
        public double ResourcesRobbed;

        [Json("v")]
        public DateTime? LastResourcesRobbedDate;
        /// <summary>
        /// Every scalar and date is copied from other first, then Units are reconciled, and the
        /// robbery notification is synced last so it follows the merged NextAvailableRobberyDate.
        /// </summary>
        public void Update(UserEditContext user, UserWorldData other)
        {
            LastUnitId = other.LastUnitId;

            RobberyCounter = other.RobberyCounter;
            WasUserCheatGrabFixed = other.WasUserCheatGrabFixed;
            LastDateVipRobCounterAdded = other.LastDateVipRobCounterAdded;
            NextAvailableRobberyDate = other.NextAvailableRobberyDate;

            DrawingCaravansSentToday = other.DrawingCaravansSentToday;
            ResourceCaravansSentToday = other.ResourceCaravansSentToday;
            IncomingResourcesToday = other.IncomingResourcesToday;
            IncomingDrawingsToday = other.IncomingDrawingsToday;
            LastIncomingCaravansDate = other.LastIncomingCaravansDate;
            TradingOffersToday = other.TradingOffersToday;
            TradingCapacityToday = other.TradingCapacityToday;
            TradingOfferDate = other.TradingOfferDate;
            CanNotBeAttacked = other.CanNotBeAttacked;
            LastSectorRobberyDate = other.LastSectorRobberyDate;
            ResourcesRobbed = other.ResourcesRobbed;
            LastResourcesRobbedDate = other.LastResourcesRobbedDate;

            // The list reference from other is taken as is, so both objects share one
            // ResourcesFlow list afterwards.
            ResourcesFlow = other.ResourcesFlow;

            // Units match by UnitId; the callback that queues OnUnitAdded also notifies, but only
            // for units owned by another user, while the one queueing OnUnitRemoved sends no
            // notification.
            UpdatableUtils.Update(user, ref Units, other.Units, (t, o) => t.UnitId == o.UnitId, (cx, u) =>
            {
                cx.Units.OnUnitAdded.Enqueue(u);
                if(u.OwnerUserId != cx.Id)
                    cx.Notifications.UnitAdded(u);
            }, (cx, u) =>
            {
                cx.Units.OnUnitRemoved.Enqueue(u);
            });

            if (NextAvailableRobberyDate != null)
                AppModel.LocalNotifications.ScheduleRobberyAvailable(NextAvailableRobberyDate.Value);
            else
                AppModel.LocalNotifications.CancelRobberyAvailable();
        }

        /// <summary>
        /// Folds every field into one int by multiplying by 397 and xoring; unchecked lets the
        /// multiplication wrap instead of throwing, and field order changes the result. Null
        /// references and empty nullables add 0.
        /// </summary>
        public int CalcHash()
        {
            unchecked
            {
                var hash = LastUnitId.GetHashCode();
                hash = (hash * 397) ^ RobberyCounter;
                hash = (hash * 397) ^ NextAvailableRobberyDate.GetHashCode();
                hash = (hash * 397) ^ DrawingCaravansSentToday;
                hash = (hash * 397) ^ ResourceCaravansSentToday;
                hash = (hash * 397) ^ (IncomingResourcesToday != null ? IncomingResourcesToday.GetHashCode() : 0);
                hash = (hash * 397) ^ IncomingDrawingsToday;
                hash = (hash * 397) ^ LastIncomingCaravansDate.GetHashCode();
                hash = (hash * 397) ^ TradingOffersToday;
                hash = (hash * 397) ^ TradingCapacityToday.GetHashCode();
                hash = (hash * 397) ^ TradingOfferDate.GetHashCode();
                hash = (hash * 397) ^ CanNotBeAttacked.GetHashCode();
                hash = (hash * 397) ^ LastSectorRobberyDate.GetHashCode();
                hash = (hash * 397) ^ WasUserCheatGrabFixed.GetHashCode();
                hash = (hash * 397) ^ LastDateVipRobCounterAdded.GetHashCode();
                hash = (hash * 397) ^ ResourcesRobbed.GetHashCode();
                hash = (hash * 397) ^ (LastResourcesRobbedDate.HasValue ? LastResourcesRobbedDate.GetHashCode() : 0);
                hash = (hash * 397) ^ (this.Units != null ? UpdatableUtils.CalcHash(this.Units, o => o.CalcHash()) : 0);
                hash = (hash * 397) ^ (this.ResourcesFlow != null ? UpdatableUtils.CalcHash(this.ResourcesFlow, null) : 0);
                return hash;
            }
        }

        /// <summary>
        /// Only events due at or before time qualify, and a robbery wins only when strictly earlier
        /// than the arrival. Example: time 12:00, robbery 11:00, unit 11:30 gives the robbery at
        /// 11:00; a unit at 11:00 gives the arrival instead. Null means nothing is due.
        /// </summary>
        public INEvent GetNextEvent(UserEditContext user, DateTime time)
        {
            var arrivalTime = time;
            var nextRobberyAvailableTime = GetNextRobberyAvailableTime(time);
            var unit = GetNextArrivedUnit(ref arrivalTime);
            if (nextRobberyAvailableTime != null && (unit == null || nextRobberyAvailableTime.Value < arrivalTime))
                return new NEventRobberyAvailable(nextRobberyAvailableTime.Value);
            if (unit != null)
                return new NEventUnitArrived(unit, arrivalTime);
            return null;
        }

        /// <summary>
        /// time starts as the cutoff and shrinks to each accepted arrival, so the result is the
        /// earliest arrival at or before the cutoff; on equal times the unit later in Units wins,
        /// because equality is accepted.
        /// </summary>
        private Unit GetNextArrivedUnit(ref DateTime time)
        {
            //выбираем только самый ранний пришедший юнит
            // Detect first arrived unit
            Unit unit = null;
            foreach (var test in Units)
            {
                var testTime = GetArrivalTime(test);
                
                // Unit does not go anywhere, skip
                if (testTime == null) continue;

                // Unit is arrived later than time, skip
                if (testTime.Value > time)
                    continue;

                // Save unit, time and continue
                unit = test;
                time = testTime.Value;
            }
            return unit;
        }

        /// <summary>
        /// Forward movement counts unless it is being canceled; a canceling forward state falls
        /// through to the return trip, and a unit in neither state has no arrival.
        /// </summary>
        static DateTime? GetArrivalTime(Unit u)
        {
            if (u.StateMovingForward != null && !u.StateMovingForward.Canceling)
                return u.StateMovingForward.ArrivalTime;
            if (u.StateMovingBack != null)
                return u.StateMovingBack.ArrivalTime;
            return null;
        }

        /// <summary>
        /// Yields the robbery date only when it is already due by time, otherwise null.
        /// </summary>
        private DateTime? GetNextRobberyAvailableTime(DateTime time)
        {
            return (NextAvailableRobberyDate != null
                    && NextAvailableRobberyDate.Value <= time)
                       ? NextAvailableRobberyDate
                       : (DateTime?) null;
        }
    }
}
