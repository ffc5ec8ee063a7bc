/*
 * Produces a localized header for a building type and a preview level. The header key comes from
 * the type's defensive kind, or from its group when it has no defensive kind. The preview level
 * passes defense levels through with 0 raised to 1 and snaps resource building levels down to
 * fixed steps. Every other type gives 0.
 */
using Assets.Model.Gameplay.Common.SceneObjects;
using System.Linq;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.Model.Common.Misc
{
    public static class BuildingFormatHelper
    {
        /// <summary>
        /// Ascending steps that a level snaps down to. A level below the first step still maps to
        /// the first step.
        /// </summary>
        private static readonly int[] ResourceClickersBuildingsLevels = new[] {2, 3, 5, 7, 10};
        private static readonly int[] ResourceBuildingsLevels = new[] {1, 3, 5, 7, 10};

        private static readonly int[] ResourceBuildings = new[] {BuildingTypeId.BuildingIdWarehouse, BuildingTypeId.BuildingIdBank};
        private static readonly int[] ResourceClickerBuildings = new[] {BuildingTypeId.BuildingIdUraniumMine, BuildingTypeId.BuildingIdHousingEstate, BuildingTypeId.BuildingIdTitaniumShaft};
        private static readonly int[] DefenseBuildings = new[] {BuildingTypeId.BuildingIdGunTurrets, BuildingTypeId.BuildingIdMissileTurrets, BuildingTypeId.BuildingIdWallLevel1Gate};

        public static string GetFormatedBuildingString(SceneObjectType type)
        {
            var info = type.BuildingInfo;

            var defenseKind = info.DefensiveKind;
            var groupId = info.GroupId;

            // The fallback key when no rule below applies. Whichever key is chosen is localized
            // with type.Name as its argument.
            var title = "forms-buildingInfo-headergeneralTitle";
            if (defenseKind != null)
            {
                if (defenseKind == DefensiveKind.Tower || defenseKind == DefensiveKind.Robot)
                {
                    // Type id 800 keeps the general title even when it is a tower or a robot.
                    if (type.Id != 800)
                    {
                        title = "forms-buildingInfo-defenceBuilding";    
                    }
                }
            }
            else
            {
                // All four decoration groups share one key. Any other group keeps the general
                // title.
                switch (groupId)
                {
                    case BuildingGroupId.DecorForSector:
                        title = "forms-buildingInfo-decoration";
                        break;
                    case BuildingGroupId.DecorForWalls:
                        title = "forms-buildingInfo-decoration";
                        break;
                    case BuildingGroupId.DecorForSectorAndWalls:
                        title = "forms-buildingInfo-decoration";
                        break;
                    case BuildingGroupId.DecorForLand:
                        title = "forms-buildingInfo-decoration";
                        break;
                }
            }
            return Localizer.Instance.Localize(title, type.Name);
        }

        public static int GetBuildingPreviewLevel(SceneObject so)
        {
            return GetBuildingPreviewLevel(so.Type, so.Level);
        }

        public static int GetBuildingPreviewLevel(SceneObjectType sot, int level)
        {
            var isDefense = DefenseBuildings.Contains(sot.Id);
            var isResource = ResourceBuildings.Contains(sot.Id);
            var isResourceClicker = ResourceClickerBuildings.Contains(sot.Id); 
            var isBuildingResource = isDefense || isResource || isResourceClicker;

            if (isBuildingResource)
            {
                // Defense types show their own level, with 0 shown as 1. Resource types use
                // ResourceBuildingsLevels, and clicker types use ResourceClickersBuildingsLevels.
                return isDefense 
                    ? (level == 0 ? 1 : level)
                    : GetResourceBuildingLevel((isResource)
                        ? ResourceBuildingsLevels : 
                        ResourceClickersBuildingsLevels, level);
            }

            return 0;
        }

        /// <summary>
        /// Returns the largest step not above level, or the first step when level is below it. With
        /// {1, 3, 5, 7, 10}: level 4 gives 3, level 12 gives 10 and level 0 gives 1. With {2, 3, 5,
        /// 7, 10}, level 1 gives 2. The trailing 1 covers an empty array.
        /// </summary>
        private static int GetResourceBuildingLevel(int[] arr, int level)
        {
            var len = arr.Length;
            for (int i = 0; i < len; i++)
            {
                if (i < len - 1 && level < arr[i + 1]) return arr[i];

                if (level >= arr[i] && i == len - 1) return arr[i];
            }
            return 1;
        }
    }
}
