/*
 * Orders a batch of troops. Unlike the other buy commands, this one computes its price in
 * Validate: the base checks run, then the next-level unit price is scaled by the troop count and
 * checked against funds. PreEdit charges that amount and queues an order in the troops factory.
 * Edit applies the server's order id and price, and when this order started its group's queue it
 * also fills in the finish time and schedules a notification. Undo removes the order and refunds.
 */
using System;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;


namespace Assets.Model.Gameplay.Shop.Commands
{
    public class BuyTroopsCmd :
        BuyCmd
    {
        private Resources _price;

        private bool _firstOrderAdded;

        private TroopsOrder _order;


        public BuyTroopsCmd(SceneObject sceneObject)
        {
            if (!sceneObject.IsTroops)
                throw new ArgumentException("!IsTroops");

            Init("Buy", new Input { SceneObject = sceneObject });
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            base.Validate(user, input);
            var sceneObject = input.SceneObject;
            // The unit price is scaled by TroopsInfo.Count, which the base Validate has already
            // required to be above zero.
            _price = user.Shop.GetPrice(sceneObject.Type, sceneObject.Level + 1);
            _price.Scale(sceneObject.TroopsInfo.Count);
            if (!user.Resources.IsEnough(_price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "not enought resources");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            var newObject = input.SceneObject;

            user.Resources.Substract(_price);

            // _firstOrderAdded reports whether this order is the group's first, which tells Edit
            // whether to set the finish time and schedule a notification.
            _order = user.Troops.Factory.AddOrder(user, newObject.Type, newObject.TroopsInfo.Count, user.Normalization.Time, out _firstOrderAdded);
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            var newObject = input.SceneObject;
            // Fetched for the group of this troop type; it is used only when this command added
            // the first order.
            var firstOrder = user.Troops.Factory.GetFirstOrder(newObject.Type.TroopsInfo.GroupId);
            // The server names the new order.
            _order.Id = output.Id;

            if (_price.NotEquals(output.Price))
                user.Resources.Add(_price.Substract(output.Price));

            if (_firstOrderAdded)
                firstOrder.ConstructionInfo.ConstructionFinishTime = output.FinishTime;

            // Buying one of the listed type ids clears the matching faster-build flag in
            // ConstructionData.
            if (newObject.TypeId == 1 || newObject.TypeId == 17)
            {
                user.ConstructionData.BuildTrooperFaster = false;
            }
            if (newObject.TypeId == 2 || newObject.TypeId == 18)
            {
                user.ConstructionData.BuildDogFaster = false;
            }
            if (newObject.TypeId == 13 || newObject.TypeId == 29)
            {
                user.ConstructionData.BuildReconFaster = false;
            }

            if (_firstOrderAdded)
            {
                var troopsType = StaticData.GetObjectType(newObject.TypeId);
                var timeLeft = user.Troops.Factory.GetFirstOrderTotalTimeLeft(troopsType.TroopsInfo.GroupId);
                // A null time left counts as zero, so the notification then falls at the current
                // normalized time.
                var finishTime = user.Normalization.Time + timeLeft.GetValueOrDefault();
                AppModel.LocalNotifications.ScheduleTroops((int)firstOrder.Id, troopsType.Id, newObject.TroopsInfo.Count, finishTime);
            }
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            var newObject = input.SceneObject;
            // Removes the order by type and count rather than through the stored _order.
            user.Troops.Factory.RemoveOrder(newObject.Type, newObject.TroopsInfo.Count);
            user.Resources.Add(_price);
        }
    }

}
