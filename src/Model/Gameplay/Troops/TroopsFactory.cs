using System;
using System.Collections.Generic;
using Assets.Model.Gameplay.Normalization;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Troops
{
    /// <summary>
    /// The user's troop training queue. Orders of one troop group are trained one after the other
    /// in list order; only the first order of a group has a construction period running.
    /// </summary>
    public class TroopsFactory : INormalizable, IUpdatable<TroopsFactory>
    {
        [Json("o")]
        public List<TroopsOrder> Orders = new List<TroopsOrder>();

        /// <summary>
        /// The order whose current unit finishes first, or whose boost was bought first, not after
        /// the given time.
        /// </summary>
        public INEvent GetNextEvent(UserEditContext user, DateTime time)
        {
            TroopsOrder next = null;
            foreach (var order in Orders)
            {
                var finishTime = order.ConstructionInfo == null ? null : order.BoostNormalizationTime ?? order.ConstructionInfo.ConstructionFinishTime;
                if (!finishTime.HasValue || finishTime.Value > time) continue;
                next = order;
                time = finishTime.Value;
            }
            return next == null ? null : new NEventTroopsFinished(next, time);
        }

        public void Update(UserEditContext user, TroopsFactory other)
        {
            UpdatableUtils.Update(user, ref Orders, other.Orders, (t, o) => t.Id == o.Id,
                (u, o) => u.Troops.Factory.OnTroopsOrderChanged.Enqueue(o),
                (u, o) => u.Troops.Factory.OnTroopsOrderChanged.Enqueue(o));
        }

        public int CalcHash()
        {
            return UpdatableUtils.CalcHash(Orders, o => o.CalcHash());
        }
    }
}
