/*
 * Buys one more regular construction worker with resources. PreEdit prices the next worker from
 * the current count, pays and raises the count. If temporary workers then push the total past the
 * static maximum, it also drops the first temporary worker entry. Edit refunds any gap from the
 * output price, and Undo reverses every step.
 */
using System;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    public class BuyConstructionWorkerCmd : UserEditCmd<BuyConstructionWorkerCmd.Output>
    {
        /// <summary>
        /// Expiry time of the temporary worker removed by the limit check. It is kept so Undo can
        /// put that worker back at the front of the list.
        /// </summary>
        private DateTime? DeletedAdditionalConstructionWorker;
        private Resources _price;

        public BuyConstructionWorkerCmd()
        {
            EventCategory = EventCategory.Shop;
            Init("BuyConstructionWorker");
        }

        protected override void PreEdit(UserEditContext user)
        {
            // The price depends on the count before the increment below.
            _price = Static.StaticData.Current.ConstructionData.GetWorkerNextPrice(user.ConstructionData.ConstructionWorkersCount);
            if (!user.Resources.IsEnough(_price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "not enought resources");
            }

            user.Resources.Substract(_price);
            user.ConstructionData.ConstructionWorkersCount++;
            
            CheckConstructionWorkersExceedLimit(user);

            user.Workers.Update();
        }

        /// <summary>
        /// When the output price differs, the gap between the charged and returned price is added
        /// back.
        /// </summary>
        protected override void Edit(UserEditContext user, Output output)
        {
            if (_price.NotEquals(output.Price))
                user.Resources.Add(_price.Substract(output.Price));
        }

        protected override bool Undo(UserEditContext user)
        {
            user.Resources.Add(_price);

            user.ConstructionData.ConstructionWorkersCount--;

            if (DeletedAdditionalConstructionWorker.HasValue)
            {
                // Reinserted at index 0, where the limit check removed it from.
                user.ConstructionData.AdditionalWorkersExpireDateTimes.Insert(0, DeletedAdditionalConstructionWorker.Value);
            }

            user.Workers.Update();
            return false;
        }

        private void CheckConstructionWorkersExceedLimit(UserEditContext user)
        {
            var additionalWorkers = user.ConstructionData.AdditionalWorkersExpireDateTimes;
            var additionalWorkersCount = additionalWorkers != null ? additionalWorkers.Count : 0;

            var constructionWorkersCount = user.ConstructionData.ConstructionWorkersCount;
            var totalWorkersCount = additionalWorkersCount + constructionWorkersCount;
            var maxWorkersCount = Static.StaticData.Current.ConstructionData.GetWorkerMaxCount();

            // Example: 4 regular workers after the increment plus 2 temporary workers make 6. With
            // a maximum of 5, the first temporary entry is removed. With no temporary workers,
            // nothing is removed even above the maximum.
            if (additionalWorkersCount > 0 && totalWorkersCount > maxWorkersCount)
            {
                DeletedAdditionalConstructionWorker = additionalWorkers[0];
                additionalWorkers.RemoveAt(0);
            }
        }


        public class Output
        {
            [Json("r")]
            public Resources Price;
        }
    }
}
