/*
 * Backs the repair and improve buttons of a defensive building. Set keeps a user reference to the
 * object, publishes whether it is broken, and shows the improve button only for an unbroken
 * building whose type is not the strongest robot type in the defensive shop tab. OnRepair runs a
 * repair command on the stored reference. OnImprove opens the available-buildings form for the
 * same slot, passing this object as the current robot. Both handlers depend on Set having been
 * called first.
 */
#region

using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Forms.BuildingShop;
using Assets.Model.Gameplay.Users;

#endregion

namespace Assets.ViewModel.Base.Forms.BuildingInfo
{
    public class DefenceBuildingControlsContext : SimpleContext
    {
        public readonly BoolProperty IsBroken = new BoolProperty();

        public readonly BoolProperty ImproveButtonVisibility = new BoolProperty();

        /// <summary>
        /// Stored so the button handlers can resolve the object again from a fresh user context.
        /// </summary>
        private UserRef<SceneObject> _soRef;

        public void Set(UserReadContext user, SceneObject so)
        {
            _soRef = new UserRef<SceneObject>(user, so);
            IsBroken.Set(so.BuildingInfo.Broken);
            ImproveButtonVisibility.Set(so.TypeId != GetTypeIdOfLastDefBuilding(user) && !so.BuildingInfo.Broken);
        }

        public void OnRepair()
        {
            new RepairBuildingCmd(_soRef).Execute();
        }

        public void OnImprove()
        {
            using (UserReadContext user = AppModel.ReadUser())
            {
                SceneObject so = _soRef.Get(user);
                int slotId = so.GraphicsInfo.SlotId;
                AppViewModel.Forms.Open(FormType.AvailableBuildingsForm, new BuildingShopContext.State { SlotId = slotId, CurrentRobotRef = _soRef });
            }
        }

        /// <summary>
        /// Picks the robot type with the highest level-1 DefenceBonusPoints in the defensive tab
        /// and returns its Id. It returns -1 when the tab is absent or its list is empty.
        /// </summary>
        private int GetTypeIdOfLastDefBuilding(UserReadContext user)
        {
            List<SceneObjectType> typesList;
            SceneObjectType currLastRobotType = null;
            if (user.Buying.ShopTabs.TryGetValue((int)ShopTab.DefensiveBuildings, out typesList))
            {
                if (typesList.Count == 0)
                {
                    return -1;
                }

                int i;
                // The first loop stops at the first robot type, which becomes the starting
                // candidate.
                for (i = 0; i < typesList.Count; i++)
                {
                    currLastRobotType = typesList[i];
                    if (IsRobot(currLastRobotType))
                    {
                        break;
                    }
                }

                // Continues just after the starting candidate. A later robot replaces the
                // candidate only with a strictly larger bonus, so ties keep the earlier type.
                // Example: bonuses 10, 30, 20 select the type with 30. A candidate whose level-1
                // bonus is undefined is never replaced.
                for (i++; i < typesList.Count; i++)
                {
                    SceneObjectType robotType = typesList[i];
                    if (!IsRobot(robotType))
                    {
                        continue;
                    }

                    int? currDefenceBonusPoints = currLastRobotType.BuildingInfo.GetLevelInfo<BuildingLevelInfo>(1).DefenceBonusPoints;
                    if (currDefenceBonusPoints.HasValue)
                    {
                        int? nextDefenceBonusPoints = robotType.BuildingInfo.GetLevelInfo<BuildingLevelInfo>(1).DefenceBonusPoints;
                        if (nextDefenceBonusPoints.HasValue && currDefenceBonusPoints.Value < nextDefenceBonusPoints.Value)
                        {
                            currLastRobotType = robotType;
                        }
                    }
                }
            }

            return currLastRobotType != null ? currLastRobotType.Id : -1;
        }

        private static bool IsRobot(SceneObjectType type)
        {
            // A type counts as a robot only when its defensive kind is set and equals Robot.
            return type.BuildingInfo.DefensiveKind.HasValue && type.BuildingInfo.DefensiveKind.Value == DefensiveKind.Robot;
        }
    }
}
