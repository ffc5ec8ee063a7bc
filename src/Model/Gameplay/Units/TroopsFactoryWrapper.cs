using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Events;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;

namespace Assets.Model.Gameplay.Units
{
    /// <summary>
    /// Read side of the troop training queue. Times are taken at the user's normalization time,
    /// and a unit's training time comes from the construction data, so boosts and acceleration
    /// apply.
    /// </summary>
    public abstract class TroopsFactoryWrapperReadOnly
    {
        protected readonly UserGameData GameData;

        public readonly UserEvent<TroopsOrder> OnTroopsOrderChanged = new UserEvent<TroopsOrder>("Troops.Factory.OnTroopsOrderChanged");

        protected TroopsFactoryWrapperReadOnly(User user)
        {
            GameData = user.GameData.MustBeUpdatable();
        }

        protected TroopsFactory Data
        {
            get
            {
                var troops = GameData.TroopsData;
                return troops.TroopsFactory ?? (troops.TroopsFactory = new TroopsFactory());
            }
        }

        public List<TroopsOrder> Orders
        {
            get { return Data.Orders; }
        }

        public int OrdersCount
        {
            get { return Data.Orders.Count; }
        }

        public TroopsOrder GetOrder(long id)
        {
            return Data.Orders.FirstOrDefault(o => o.Id == id);
        }

        public TroopsOrder[] GetOrders(TroopsGroupId groupId)
        {
            return Data.Orders.Where(o => GroupOf(o) == groupId).ToArray();
        }

        public TroopsOrder GetFirstOrder(TroopsGroupId groupId)
        {
            return Data.Orders.FirstOrDefault(o => GroupOf(o) == groupId);
        }

        /// <summary>
        /// The orders whose current unit is being trained.
        /// </summary>
        public TroopsOrder[] GetOrdersInProgress()
        {
            return Data.Orders.Where(o => o.ConstructionInfo != null && o.ConstructionInfo.ConstructionFinishTime.HasValue).ToArray();
        }

        /// <summary>
        /// An empty group may get orders once one of its troop types can be bought.
        /// </summary>
        public bool IsOrderEnabled(UserReadContext user, TroopsGroupId groupId)
        {
            return StaticData.Current.SceneObjectTypes
                .Where(t => t.TroopsInfo != null && t.TroopsInfo.GroupId == groupId)
                .Any(t => !user.Buying.GetBuyingObject(t).Buyable.IsLocked);
        }

        /// <summary>
        /// Time until the whole order is trained: the rest of the current unit and every pending
        /// unit after it; an order still waiting in the queue counts all its units.
        /// </summary>
        public TimeSpan? GetOrderTotalTimeLeft(TroopsOrder order)
        {
            if (order == null)
                return null;
            var perUnit = UnitTime(order);
            var finish = order.ConstructionInfo == null ? null : order.ConstructionInfo.ConstructionFinishTime;
            if (!finish.HasValue)
                return TimeSpan.FromTicks(perUnit.Ticks * order.PendingCount);
            var current = finish.Value - GameData.NormalizationTime;
            if (current < TimeSpan.Zero)
                current = TimeSpan.Zero;
            return current + TimeSpan.FromTicks(perUnit.Ticks * Math.Max(0, order.PendingCount - 1));
        }

        public TimeSpan? GetFirstOrderTotalTimeLeft(TroopsGroupId groupId)
        {
            return GetOrderTotalTimeLeft(GetFirstOrder(groupId));
        }

        /// <summary>
        /// When training of the order's first unit began, counting back over the units already
        /// trained; null for an order still waiting in the queue.
        /// </summary>
        public DateTime? GetOrderTotalStartTime(TroopsOrder order)
        {
            if (order == null || order.ConstructionInfo == null || !order.ConstructionInfo.ConstructionStartTime.HasValue)
                return null;
            var built = order.TotalCount - order.PendingCount;
            return order.ConstructionInfo.ConstructionStartTime.Value - TimeSpan.FromTicks(UnitTime(order).Ticks * built);
        }

        /// <summary>
        /// Percent of the whole order already trained, 0 to 100; null when the order has no time
        /// left to measure (its callers show it as a 0..100 value).
        /// </summary>
        public int? GetOrderTotalProgress(TroopsOrder order)
        {
            var left = GetOrderTotalTimeLeft(order);
            if (!left.HasValue || order.TotalCount <= 0)
                return null;
            var total = UnitTime(order).Ticks * (double) order.TotalCount;
            if (total <= 0)
                return 100;
            return (int)Math.Round(100 * Math.Max(0, Math.Min(1, 1 - left.Value.Ticks / total)));
        }

        public TroopsOrder GetOrderWithMinimalTotalTimeLeft(IEnumerable<TroopsOrder> orders)
        {
            return orders.Where(o => o != null)
                .OrderBy(o => GetOrderTotalTimeLeft(o) ?? TimeSpan.MaxValue)
                .FirstOrDefault();
        }

        /// <summary>
        /// Time until every order of the group is trained.
        /// </summary>
        public TimeSpan GetGroupQueueTime(UserReadContext user, TroopsGroupId groupId)
        {
            return GetOrders(groupId).Aggregate(TimeSpan.Zero, (sum, o) => sum + (GetOrderTotalTimeLeft(o) ?? TimeSpan.Zero));
        }

        protected static TroopsGroupId GroupOf(TroopsOrder order)
        {
            return StaticData.GetObjectType(order.TypeId).TroopsInfo.GroupId;
        }

        private TimeSpan UnitTime(TroopsOrder order)
        {
            return TimeSpan.FromTicks(GameData.ConstructionData.GetConstructionTicks(order));
        }
    }

    public class TroopsFactoryWrapper : TroopsFactoryWrapperReadOnly
    {
        public TroopsFactoryWrapper(User user) : base(user)
        {
        }

        /// <summary>
        /// Queues an order at the end of its group. The first order of a group starts training at
        /// time; until the server names it, a new order has a negative id.
        /// </summary>
        public TroopsOrder AddOrder(UserEditContext user, SceneObjectType type, long count, DateTime time, out bool firstOrderAdded)
        {
            var id = Math.Min(0, Data.Orders.Select(o => o.Id).DefaultIfEmpty(0).Min()) - 1;
            var order = new TroopsOrder(id, type.Id, count);
            firstOrderAdded = GetFirstOrder(type.TroopsInfo.GroupId) == null;
            Data.Orders.Add(order);
            if (firstOrderAdded)
                user.ConstructionData.SetConstructionPeriod(order, time);
            OnTroopsOrderChanged.Enqueue(order);
            return order;
        }

        /// <summary>
        /// Takes back the last order of the type with that count, as AddOrder made it.
        /// </summary>
        public void RemoveOrder(SceneObjectType type, long count)
        {
            var order = Data.Orders.LastOrDefault(o => o.TypeId == type.Id && o.TotalCount == count);
            if (order == null)
                return;
            Data.Orders.Remove(order);
            OnTroopsOrderChanged.Enqueue(order);
        }
    }
}
