/*
 * Holds the timing of a construction, troop order or unit shown in a boost form, and derives
 * remaining time, progress and total queue time from it. Chained Set overloads fill it from raw
 * times, another instance, a ConstructionObjInfo, a troops group's first order, or a unit
 * reference. Once a unit reference is set, GetLeftTime, GetIsInProgress and GetProgress read the
 * unit instead of the stored times. GetTotalQeueueTime needs the troops-group Set first, because
 * it reads _order and _troopsGroupId.
 */
using System;
using System.Reflection;
using Assets.Model.Common.Logging;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Dependencies.Logging;

namespace Assets.ViewModel.Forms.Boost
{
    public class ConstructionViewModelInfo
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public int Level;
        public DateTime? ConstructionStartTime;
        public DateTime? ConstructionFinishTime;
        public bool InstantFinish;

        private TroopsOrder _order;
        private TroopsGroupId? _troopsGroupId;
        private UserRef<Unit> _unitsRef;

        /// <summary>
        /// Adds up the first order's remaining time, one level-1 build time for each further
        /// pending unit of that order, and the full build time of every queued order that has not
        /// started. Example: 30 s left, PendingCount 3 and 10 s per unit give 30+2*10=50; a waiting
        /// order of 4 units at 5 s adds 20, for 70 in total. The method also overwrites
        /// ConstructionStartTime with the order's start.
        /// </summary>
        public TimeSpan GetTotalQeueueTime(UserReadContext user)
        {
            ConstructionStartTime = _order.ConstructionInfo.ConstructionStartTime;

            var orders = user.Troops.Factory.GetOrders(_troopsGroupId.Value);
            // An order with no remaining time returns zero, and its pending units are not counted.
            if (_order.ConstructionInfo.LeftTime != null)
            {
                var leftSeconds = (long) _order.ConstructionInfo.LeftTime.Value.TotalSeconds;
                leftSeconds += (_order.PendingCount - 1) *
                               (StaticData.GetObjectType(_order.TypeId).SaleableInfo.GetLevelInfo(1).ConstructionSeconds);
                long pendingSeconds = 0;
                foreach (var pendingOrder in orders)
                {
                    // The first order is also in this list, but it is skipped by the LeftTime
                    // check below. Empty orders add nothing.
                    if (pendingOrder.TotalCount == 0)
                        continue;
                    if (pendingOrder.ConstructionInfo.LeftTime != null)
                        continue;
                    pendingSeconds +=
                        (StaticData.GetObjectType(pendingOrder.TypeId).SaleableInfo.GetLevelInfo(1)
                            .ConstructionSeconds*pendingOrder.PendingCount);
                }

                leftSeconds += pendingSeconds;
                return TimeSpan.FromSeconds(leftSeconds);
            }
            return TimeSpan.Zero;
        }
        /// <summary>
        /// A unit's time wins when a unit is set. Otherwise the result is the finish time minus the
        /// normalized current time, which goes negative once the finish has passed, or null when
        /// there is no finish time.
        /// </summary>
        public TimeSpan? GetLeftTime(UserReadContext user)
        {
            if (!_unitsRef.IsNull)
                return _unitsRef.Get(user).LeftTime;
            if (ConstructionFinishTime == null)
                return null;
            return ConstructionFinishTime.Value - user.Normalization.Time;
        }
        
        /// <summary>
        /// Every Set returns this, so calls can be chained.
        /// </summary>
        public ConstructionViewModelInfo Set(DateTime? start, DateTime? finish)
        {
            ConstructionStartTime = start;
            ConstructionFinishTime = finish;
            return this;
        }
        
        /// <summary>
        /// A null source leaves all fields unchanged. The order, group and unit reference are never
        /// copied.
        /// </summary>
        public ConstructionViewModelInfo Set(ConstructionViewModelInfo other)
        {
            if (other != null)
            {
                Level = other.Level;
                ConstructionStartTime = other.ConstructionStartTime;
                ConstructionFinishTime = other.ConstructionFinishTime;
                InstantFinish = other.InstantFinish;
            }
            return this;
        }

        public ConstructionViewModelInfo Set(ConstructionObjInfo other)
        {
            if (other != null)
            {
                Level = other.Level;
                ConstructionStartTime = other.ConstructionStartTime;
                ConstructionFinishTime = other.ConstructionFinishTime;
                InstantFinish = other.InstantFinish;
            }
            return this;
        }

        /// <summary>
        /// Prepares GetTotalQeueueTime by storing the group's first order and the group id it
        /// re-reads orders by.
        /// </summary>
        public ConstructionViewModelInfo Set(UserReadContext user, TroopsGroupId troopsGroupId)
        {
            _order = user.Troops.Factory.GetFirstOrder(troopsGroupId);
            _troopsGroupId = troopsGroupId;
            return this;
        }
        public ConstructionViewModelInfo Set(UserRef<Unit> unitsRef)
        {
            _unitsRef = unitsRef;
            return this;
        }

        /// <summary>
        /// Without a unit, the construction counts as in progress only when both the start and
        /// finish times are set.
        /// </summary>
        public bool GetIsInProgress(UserReadContext user)
        {
            if (!_unitsRef.IsNull)
                return _unitsRef.Get(user).Progress.HasValue;
            return ConstructionFinishTime.HasValue && ConstructionStartTime.HasValue;
        }

        public int? GetProgress(UserReadContext user)
        {
            if (!_unitsRef.IsNull)
                return _unitsRef.Get(user).Progress;
            if (!ConstructionFinishTime.HasValue || !ConstructionStartTime.HasValue)
                return null;
            var current = user.Normalization.Time;
            // Past the finish time, a non-instant item logs an error and reports 100. Instant
            // items go on to the formula below, where Math.Min also caps them at 100.
            if (!InstantFinish && current > ConstructionFinishTime.Value)
            {
                Log.Error("Construction finish time < NormalizationTime");
                return 100;
            }

            var left = (ConstructionFinishTime.Value - current).TotalSeconds;
            var total = (ConstructionFinishTime.Value - ConstructionStartTime.Value).TotalSeconds;
            // This is the elapsed share of the interval, in percent. Example: total 200 s, 50 s
            // left gives 100*(1-0.25) = 75. Equal start and finish make total zero, which is
            // shown as complete, and an overdue item is capped at 100.
            if (total <= 0)
                return 100;
            return (int) (100.0*Math.Min(1.0, 1 - left/total));
        }
    }
}
