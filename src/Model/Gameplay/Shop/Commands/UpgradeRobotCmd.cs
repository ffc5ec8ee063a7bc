/*
 * Replaces a robot at its highest level with a later type from the robot upgrade list, charging
 * the price difference. Validate resolves the robot and target type, checks data, list order and
 * funds, and stores the robot, both types and the price in fields. PreEdit swaps the type, resets
 * the construction level to 0, starts construction and charges the price. Edit takes the server's
 * copy of the robot and settles the price, and Undo restores type and level, clears the times and
 * refunds. The later steps read the fields set in Validate, so Validate must run first.
 */
using System;
using System.Linq;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.Serialization;


namespace Assets.Model.Gameplay.Shop.Commands
{
    public class UpgradeRobotCmd :
        UserEditCmd<UpgradeRobotCmd.Input, UpgradeRobotCmd.Otuput>
    {

        private SceneObject _robot;
        private SceneObjectType _existingSot;
        private SceneObjectType _newSot;

        private Resources _price;

        private int _prevLevel;


        public UpgradeRobotCmd(UserRef<SceneObject> robot, int newRobotType)
        {
            EventCategory = EventCategory.Buildings;
            using (var reader = AppModel.ReadUserOrUseCurrent())
            {
                
                Init("UpgradeRobot", new Input
                {
                    UpgradingRobotId = robot.Get(reader).Id,
                    NewRobotTypeId   = newRobotType,
                });
            }
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            _robot = user.Sector.GetBuilding(input.UpgradingRobotId);
            if (_robot == null)
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Object is not found");

            if (_robot.GraphicsInfo != null && _robot.GraphicsInfo.IsHidden)
            {
                throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");
            }

            _existingSot = _robot.Type;
            _newSot = StaticData.GetObjectType(input.NewRobotTypeId);
 
            if (_existingSot.SaleableInfo == null)
            {
                throw new ClientLogicException(ErrorCode.Shop_ObjectCannotBeBought, "Object cannot be bought");
            }
            // The robot must be at the last level its type offers: with three level infos it must
            // be at level 3. A negative Id is also rejected.
            if (_robot.Id < 0 || _robot.Level != _existingSot.SaleableInfo.LevelInfos.Length)
            {
                throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");
            }
            if (_existingSot.BuildingInfo != null
                && _existingSot.BuildingInfo.CanBeBroken == true
                && _robot.BuildingInfo.Broken == true)
            {
                throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");
            }
            
            var upgradeList = StaticData.Current.RobotUpgradeList;

            // A missing list turns the feature off.
            if (upgradeList == null)
                throw new ClientLogicException(ErrorCode.Generic_FunctionalityIsDisabled, "Functionality Is Disabled");
                
            if (!upgradeList.Contains(_existingSot.Id) || !upgradeList.Contains(_newSot.Id))
                throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");

            var indexOfExsiting = Array.IndexOf(upgradeList, _existingSot.Id);
            var indexOfResult = Array.IndexOf(upgradeList, _newSot.Id);

            // The target must come later in the list: with a list of A, B, C and a robot of type
            // B, target A at index 0 is refused and target C at index 2 passes. Equal indexes,
            // meaning the same type, are refused too.
            if (indexOfExsiting >= indexOfResult)
                throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");

            // The charge is the new type's level-1 price minus the current type's price at its
            // current level; for example, 500 minus 300 gives 200.
            var oldPrice = user.Shop.GetPrice(_existingSot, _robot.Level);
            var newPrice = user.Shop.GetPrice(_newSot, 1);
            _price = newPrice.Substract(oldPrice);

            if (!user.Resources.IsEnough(_price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enought resources");


            var robot = user.Sector.GetBuilding(_robot.Id);
            if (robot == null)
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Object is not found");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            // Saved before the reset so Undo can restore it.
            _prevLevel = _robot.Level;
            _robot.Type = _newSot;
            _robot.ConstructionInfo.Level = 0;
            // Counted after the type swap and level reset above; the count is passed on to
            // SetConstructionPeriod.
            var count = user.Sector.GetBuildings(_robot.Type.Id, 0).Count();
            user.ConstructionData.SetConstructionPeriod(_robot, user.Normalization.Time, count);

            user.Resources.Substract(_price);
        }

        protected override void Edit(UserEditContext user, Input input, Otuput output)
        {
            // The robot is overwritten from the server's copy, then any gap between the local and
            // server price is refunded.
            _robot.Update(user, output.UpgradedRobot);
            if (_price.NotEquals(output.Price))
                user.Resources.Add(_price.Substract(output.Price));
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            // Construction times are cleared rather than restored to what they were before
            // PreEdit.
            _robot.Type = _existingSot;
            _robot.ConstructionInfo.Level = _prevLevel;
            _robot.ConstructionInfo.ConstructionStartTime = null;
            _robot.ConstructionInfo.ConstructionFinishTime = null;

            user.Resources.Add(_price);
        }

        public class Input
        {
            [Json("o")] public long UpgradingRobotId;
            [Json("l")] public int NewRobotTypeId;
        }

        /// <summary>
        /// Server reply with the upgraded robot and the price it charged.
        /// </summary>
        public class Otuput
        {
            [Json("o")] public SceneObject UpgradedRobot;
            [Json("p")] public Resources Price;
        }
    }

}
