/*
 * Boosts one troops order found by id. A currency boost sets the finish time to now and marks the
 * order to finish whole. A market-item boost stores a boost duration and the time it was granted.
 * Undo reverses whichever branch Item selects, restoring the finish time saved in _prevFinishTime.
 * An order that no longer exists is skipped in both steps, but the base steps still run.
 */
using System;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Troops;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    /// <summary>
    /// Finishes one troops order at once for currency, or gives it the market item's boost time.
    /// </summary>
    public class BuyTroopsOrderBoostCmd : BuyTroopsBoostCmd
    {
        private readonly UserRef<TroopsOrder> _orderRef;
        private DateTime _prevFinishTime;

        public BuyTroopsOrderBoostCmd(UserRef<TroopsOrder> orderRef, int? blackMarketItemId = null)
            : base(blackMarketItemId)
        {
            _orderRef = orderRef;
        }

        protected override void FillInput(UserReadContext user, Input input)
        {
            var order = _orderRef.Get(user);
            input.TypeId = BoostTypeId.InstantTroopsOrder;
            // A missing order leaves ObjectId null, and RequireObjectId turns that into an error
            // in PreEdit and Undo.
            input.ObjectId = order == null ? (long?)null : order.Id;
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            var order = user.Troops.Factory.GetOrder(RequireObjectId(input));
            if (order != null)
            {
                // The branch follows Item, not input.BlackMarketItemId, and Undo makes the same
                // choice.
                if (Item == null)
                {
                    _prevFinishTime = order.ConstructionInfo.ConstructionFinishTime.Value;
                    order.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                    order.ConstructionInfo.InstantFinish = true;
                    order.FinishAll = true;
                }
                else
                {
                    // This branch only records the duration and its start; the finish time is not
                    // changed here.
                    order.BoostTime = TimeSpan.FromSeconds(Item.BoostData.TimeSeconds);
                    order.BoostNormalizationTime = user.Normalization.Time;
                }
            }

            base.PreEdit(user, input);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            var order = user.Troops.Factory.GetOrder(RequireObjectId(input));
            if (order != null)
            {
                if (Item == null)
                {
                    order.ConstructionInfo.ConstructionFinishTime = _prevFinishTime;
                    order.ConstructionInfo.InstantFinish = false;
                    order.FinishAll = false;
                }
                else
                {
                    // Both fields return to null, not to whatever the order held before PreEdit.
                    order.BoostTime = null;
                    order.BoostNormalizationTime = null;
                }
            }

            base.Undo(user, input);
        }
    }
}
