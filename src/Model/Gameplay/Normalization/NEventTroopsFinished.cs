/*
 * Completes troop training when normalization reaches an order's finish time. Without a boost, one
 * unit is built, or every pending unit if FinishAll is set, and the order's next unit period
 * starts at this event's time. With a boost, ProcessBoost decides how many units the boost covers,
 * and the local notification is rescheduled. Built troops are added, counted and checked against
 * quests. An emptied order is removed and the next order of the same troop group starts.
 */
namespace Assets.Model.Gameplay.Normalization
{
    using System;
    using Quests.Completions;
    using Troops;

    public class NEventTroopsFinished : NEvent
    {
        private readonly TroopsOrder _order;

        public NEventTroopsFinished(TroopsOrder order, DateTime time) :
            base(time)
        {
            _order = order;
        }

        protected override void PostProcess(UserEditContext user, DateTime fromTime)
        {
            var type = Static.StaticData.GetObjectType(_order.TypeId);
            var notify = true;
            // An instant finish only silences the completion notification; the flag is reset for
            // later events.
            if (_order.ConstructionInfo.InstantFinish)
            {
                _order.ConstructionInfo.InstantFinish = false;
                notify = false;
            }

            long builtCount;
            if (_order.BoostNormalizationTime != null)
            {
                _order.BoostNormalizationTime = null;
                builtCount = ProcessBoost(user, fromTime);
                var notificationBaseTime = user.Normalization.Time;
                var timeLeft = user.Troops.Factory.GetFirstOrderTotalTimeLeft(type.TroopsInfo.GroupId);
                // A null time left counts as zero, which makes the notification time equal to the
                // current normalization time, so nothing is scheduled.
                var notificationTime = notificationBaseTime + (timeLeft ?? TimeSpan.FromTicks(0));
                AppModel.LocalNotifications.CancelTroops((int)_order.Id);
                if (notificationTime > user.Normalization.Time)
                {
                    AppModel.LocalNotifications.ScheduleTroops((int)_order.Id, type.Id, _order.TotalCount, notificationTime);
                }
                // A boost shorter than the current unit's remaining time only moves the order
                // earlier; no troops change, so only the order-changed signal is queued.
                if (builtCount == 0)
                {
                    user.Troops.Factory.OnTroopsOrderChanged.Enqueue(_order);
                    return;
                }
            }
            else
            {
                user.ConstructionData.SetConstructionPeriod(_order, Time, buildingsCount: 0);
                builtCount = _order.FinishAll ? _order.PendingCount : 1;
            }

            _order.PendingCount -= builtCount;
            user.Troops.AddTroops(type.Id, builtCount);
            user.Stats.TroopsBuilt(type, builtCount);

            QuestCompletionByTroops.TryComplete(user, (TroopsTypeId)type.Id, builtCount);

            if (_order.PendingCount == 0)
            {
                user.Troops.Factory.Orders.Remove(_order);
                // The next order of the same group starts its period at this event's time.
                var nextOrder = user.Troops.Factory.GetFirstOrder(type.TroopsInfo.GroupId);
                if (nextOrder != null)
                {
                    user.ConstructionData.SetConstructionPeriod(nextOrder, Time, buildingsCount: 0);
                }

                if (notify)
                {
                    user.Notifications.TrainingCompleted(_order);
                }

                AppModel.LocalNotifications.CancelTroops((int)_order.Id);
            }
            user.Troops.Factory.OnTroopsOrderChanged.Enqueue(_order);
        }

        /// <summary>
        /// Spends the stored boost on the order's units and returns how many are built now.
        /// Example: units take 10 minutes, 4 remain on the current one, the boost is 25 minutes and
        /// 5 are pending. The first unit completes and leaves 21; two loops leave 11, then 1. That
        /// gives 3 built, and the next unit finishes 9 minutes after fromTime.
        /// </summary>
        private long ProcessBoost(UserEditContext user, DateTime fromTime)
        {
            var ticks = user.ConstructionData.GetConstructionTicks(_order, 0);
            var perUnitTimeSpan = TimeSpan.FromTicks(ticks);
            var boostTime = _order.BoostTime.Value;
            _order.BoostTime = null;
            var timeLeft = _order.ConstructionInfo.ConstructionFinishTime.Value - fromTime;
            if (boostTime < timeLeft)
            {
                _order.ConstructionInfo.ConstructionFinishTime -= boostTime;
                _order.ConstructionInfo.ConstructionStartTime -= boostTime;
                return 0;
            }
            long builtCount = 1;
            boostTime -= timeLeft;
            while (boostTime > perUnitTimeSpan && _order.PendingCount > builtCount)
            {
                builtCount++;
                boostTime -= perUnitTimeSpan;
            }

            // If the boost covered every pending unit, the unused remainder is stored back in
            // BoostTime rather than dropped.
            if (_order.PendingCount == builtCount)
            {
                _order.BoostTime = boostTime;
            }
            else
            {
                _order.ConstructionInfo.ConstructionFinishTime = Normalizer.NormalizeTime(fromTime + (perUnitTimeSpan - boostTime));
                _order.ConstructionInfo.ConstructionStartTime = Normalizer.NormalizeTime(_order.ConstructionInfo.ConstructionFinishTime.Value - perUnitTimeSpan);
            }

            return builtCount;
        }
    }
}
