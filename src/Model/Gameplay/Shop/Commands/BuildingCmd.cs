/*
 * Starts building or upgrading a scene object for resources and construction blocks. Validate
 * prices the next level in both and rejects the command if the user is short, keeping both prices
 * in fields. PreEdit charges them, sets the construction period and queues the start event. Edit
 * applies the server's id and times and settles any price difference. Undo refunds the locally
 * charged prices and clears the times. Type 506 also uses and restores the robot discount flag.
 */
using System.Linq;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;

namespace Assets.Model.Gameplay.Shop.Commands
{
    public abstract class BuildingCmd : BuyCmd
    {
        /// <summary>Цена улучшения</summary>
        private Resources _price;

        /// <summary>Цена улучшения в очках строительства</summary>
        private int _constructionBlockPrice;

        /// <summary>Баф на покупку со скидкой</summary>
        private bool _buyedWithDiscount; 

        protected BuildingCmd() { }

        protected override void Validate(UserReadContext user, Input input)
        {
            base.Validate(user, input);

            var sObj = input.SceneObject;

            // Priced for NextLevel and stored in a field, so PreEdit, Edit and Undo all use the
            // value seen here at validation.
            _price = user.Shop.GetPrice(sObj.Type, sObj.NextLevel, true);
            if (!user.Resources.IsEnough(_price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "not enought money");

            // тут просто проверка, что у пользователя хватает очков строительства
            _constructionBlockPrice = user.Shop.GetConstructionBlockPrice(sObj.Type, sObj.NextLevel);
            // This is only a check; the blocks are deducted later, in PreEdit.
            if (user.Invitation.ConstructionBlocks < _constructionBlockPrice)
                throw new ClientLogicException(ErrorCode.Shop_NotEnoughConstructionBlocks, "Not enough construction blocks");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            var sObj = input.SceneObject;
            // Created if absent, so SetConstructionPeriod and Edit have an object to write times
            // into.
            if (sObj.ConstructionInfo == null)
                sObj.ConstructionInfo = new ConstructionObjInfo();

            // Считаем, сколько зданий такого рода есть в городе
            var buildingsCnt = user.Sector.GetBuildings(sObj.Type.Id, 0).Count();

            // устанавливаем период строительства
            user.ConstructionData.SetConstructionPeriod(sObj, user.Normalization.Time, buildingsCnt);

            sObj.ConstructionInfo.Constructable.OnConstructionStarted.Enqueue();

            // Charges the amounts stored by Validate, not freshly computed prices.
            user.Resources.Substract(_price);
            user.Invitation.ConstructionBlocks -= _constructionBlockPrice;

            // Recomputed after the charge, so both update calls see the new resource and block
            // totals.
            user.Workers.Update();
            user.Buying.Update(true, true);

            // For type 506 the discount flag is consumed here, and its old value is saved so Undo
            // can restore it.
            if (sObj.TypeId == 506)
            {
                _buyedWithDiscount = user.ConstructionData.BuildRobotWithDiscount;
                user.ConstructionData.BuildRobotWithDiscount = false;
            }
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            var sObj = input.SceneObject;
            sObj.Id = output.Id;
            sObj.ConstructionInfo.ConstructionStartTime = output.Time;
            sObj.ConstructionInfo.ConstructionFinishTime = output.FinishTime;

            // Settles against the server's price by adding local minus server back to the user.
            // For example, a local price of 1000 and a server price of 800 return 200. Blocks are
            // settled the same way: a local 5 against a server 3 adds back 2, while a larger
            // server price gives a negative difference and removes blocks.
            if (_price.NotEquals(output.Price))
                user.Resources.Add(_price.Substract(output.Price));

            // Возвращаем разницу в очках строительства
            if (_constructionBlockPrice != output.ConstructionBlockPrice)
                user.Invitation.ConstructionBlocks += (_constructionBlockPrice - output.ConstructionBlockPrice);

            user.Workers.Update();
            user.Buying.Update(true, true);

            // A local notification is scheduled only when the server returned a finish time.
            if (output.FinishTime != null)
                AppModel.LocalNotifications.ScheduleBuilding((int) sObj.Id, sObj.TypeId, sObj.NextLevel, output.FinishTime.Value);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            var sObj = input.SceneObject;
            // Refunds the full local prices, because those are what PreEdit charged.
            user.Resources.Add(_price);
            user.Invitation.ConstructionBlocks += _constructionBlockPrice;

            sObj.ConstructionInfo.ConstructionStartTime = null;
            sObj.ConstructionInfo.ConstructionFinishTime = null;

            // Paired with the started event that PreEdit queued.
            sObj.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();

            user.Workers.Update();
            user.Buying.Update(true, true);

            // Restores the discount flag that PreEdit consumed for this type.
            if (sObj.TypeId == 506)
                user.ConstructionData.BuildRobotWithDiscount = _buyedWithDiscount;
        }
    }
}
