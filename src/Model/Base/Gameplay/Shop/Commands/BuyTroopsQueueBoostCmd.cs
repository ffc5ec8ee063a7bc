using System;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Normalization;
using Assets.Model.Gameplay.Troops;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    /// <summary>
    /// Finishes every order of one troops group, or spreads the market item's boost time over them
    /// in order. Applied when the server has accepted the purchase.
    /// </summary>
    public class BuyTroopsQueueBoostCmd : BuyTroopsBoostCmd
    {
        private readonly TroopsGroupId _groupId;

        public BuyTroopsQueueBoostCmd(TroopsGroupId groupId, int? blackMarketItemId = null)
            : base(blackMarketItemId)
        {
            _groupId = groupId;
        }

        protected override void FillInput(UserReadContext user, Input input)
        {
            input.TypeId = BoostTypeId.InstantTroopsQueue;
            input.ObjectId = (long)_groupId;
        }

        /// <summary>
        /// Each order is normalized before the next one is changed. The boost time left after one
        /// order carries over to the next; the loop stops once it is used up.
        /// </summary>
        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            TroopsOrder[] group = user.Troops.Factory.GetOrders((TroopsGroupId)RequireObjectId(input));

            if (Item == null)
            {
                foreach (TroopsOrder order in group)
                {
                    order.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                    order.ConstructionInfo.InstantFinish = true;
                    order.FinishAll = true;
                    Normalizer.Normalize(user, user.Normalization.Time);
                }
            }
            else
            {
                var time = TimeSpan.FromSeconds(Item.BoostData.TimeSeconds);
                foreach (TroopsOrder order in group)
                {
                    order.BoostTime = time;
                    order.BoostNormalizationTime = user.Normalization.Time;
                    Normalizer.Normalize(user, user.Normalization.Time);

                    if (!order.BoostTime.HasValue)
                        break;

                    time = order.BoostTime.Value;
                }
            }

            base.Edit(user, input, output);
        }
    }
}
