/*
 * Buys one more construction worker. PreEdit charges the next worker price and raises the worker
 * count before the server answers, Edit corrects the charge to the server's price, and Undo gives
 * back the price and lowers the count. _price is set in PreEdit and read by Edit and Undo, so
 * PreEdit must run first.
 */
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.Serialization;


namespace Assets.Model.Gameplay.Shop.Commands
{
    public class BuyConstructionWorkerCmd :
        UserEditCmd<BuyConstructionWorkerCmd.Output>
    {
        private Resources _price;

        public BuyConstructionWorkerCmd()
        {
            EventCategory = EventCategory.Shop;
            Init("BuyConstructionWorker");
        }

        protected override void  PreEdit(UserEditContext user)
        {
            // The price is looked up from the current worker count, before the increment below.
            _price = StaticData.Current.ConstructionData.GetWorkerNextPrice(user.ConstructionData.ConstructionWorkersCount);
            if (!user.Resources.IsEnough(_price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "not enought resources");
            user.Resources.Substract(_price);
            user.ConstructionData.ConstructionWorkersCount++;
            user.Workers.Update();
        }

        protected override void  Edit(UserEditContext user, Output output)
        {
            // Refunds the gap when the server charged a different amount; for example, a local
            // charge of 100 and a server price of 80 adds 20 back.
            if (_price.NotEquals(output.Price))
                user.Resources.Add(_price.Substract(output.Price));
        }

        /// <summary>
        /// Reverses PreEdit using the locally computed price, not the server's.
        /// </summary>
        protected override void  Undo(UserEditContext user)
        {
            user.Resources.Add(_price);
            user.ConstructionData.ConstructionWorkersCount--;
            user.Workers.Update();
        }

        public class Output
        {
                [Json("r")] public Resources Price;
        }
    }

}
