// A stand-in for the game's server: the sector's robots and the blue light's bonuses.
using System;
using System.Linq;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Shop.Commands;
using Void = Assets.Model.Network.GameServer.Void;

namespace GameServerStub
{
    public sealed partial class GameMethods
    {
        partial void RegisterSector()
        {
            // A robot at its type's last level becomes a later type of the upgrade list, at level 0
            // under construction, for the difference of the two prices.
            UserCommand<UpgradeRobotCmd.Input, UpgradeRobotCmd.Otuput>("UpgradeRobot", (user, input) =>
            {
                var robot = Building(user, input.UpgradingRobotId);
                var type = ObjectType(robot.TypeId);
                var next = ObjectType(input.NewRobotTypeId);
                var upgrades = _data.Static.RobotUpgradeList;
                if (upgrades == null)
                    throw new ServerFault(ErrorCode.Generic_FunctionalityIsDisabled, "Functionality Is Disabled");
                if (type.SaleableInfo == null || robot.ConstructionInfo.Level != type.SaleableInfo.LevelInfos.Length
                    || Array.IndexOf(upgrades, type.Id) < 0 || Array.IndexOf(upgrades, type.Id) >= Array.IndexOf(upgrades, next.Id))
                    throw new ServerFault(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");

                var level = next.SaleableInfo.GetLevelInfo(1);
                var price = Resources.Substract(level.Price, type.SaleableInfo.GetLevelInfo(robot.ConstructionInfo.Level).Price);
                Pay(user, price);
                var now = Now();
                robot.TypeId = next.Id;
                robot.ConstructionInfo.Level = 0;
                robot.ConstructionInfo.ConstructionStartTime = now;
                robot.ConstructionInfo.ConstructionFinishTime = now.AddSeconds(level.ConstructionSeconds);
                return new UpgradeRobotCmd.Otuput { UpgradedRobot = robot, Price = price };
            });

            // The bonus the blue-light popup has shown leaves the state's obtained bonuses.
            UserCommand<RemoveBlueLightBonusCmd.Input, Void>("RemoveBlueLightBonus", (user, input) =>
            {
                var states = user.BluelightData == null ? null : user.BluelightData.BluelightByEventIds;
                var state = states == null ? null : states.Values.FirstOrDefault(s => s.EventId == input.EventId);
                if (state == null || state.ObtainedBonusIds == null || !state.ObtainedBonusIds.Remove(input.BonusId))
                    throw new ServerFault(ErrorCode.Generic_ObjectNotFound, "Bonus not found");
                return null;
            });
        }
    }
}
