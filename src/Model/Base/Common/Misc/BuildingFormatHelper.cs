/*
 * Produces the localized header for a building's info view and the level at which its preview
 * image is shown. The header key depends on whether the building has a defensive kind or belongs
 * to a decoration group. The preview level depends on which of three static id groups the building
 * type belongs to, and resource buildings are snapped down to fixed level steps.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;


namespace Assets.Model.Base.Common.Misc
{
    public static class BuildingFormatHelper
    {
        private static readonly int[] ResourceClickersBuildingsLevels = new int[] { 2, 3, 5, 7, 10 };
        private static readonly int[] ResourceBuildingsLevels = new int[] { 1, 3, 5, 7, 10 };
        private static readonly int[] ResourceBuildings = new int[] { BuildingTypeId.BuildingIdWarehouse, BuildingTypeId.BuildingIdBank };
        private static readonly int[] ResourceClickerBuildings = new int[] { BuildingTypeId.BuildingIdUraniumMine, BuildingTypeId.BuildingIdHousingEstate, BuildingTypeId.BuildingIdTitaniumShaft };
        private static readonly int[] DefenseBuildings = new int[] { BuildingTypeId.BuildingIdGunTurrets, BuildingTypeId.BuildingIdMissileTurrets, BuildingTypeId.BuildingIdWallLevel1Gate };

        public static string GetFormatedBuildingString(SceneObjectType type)
        {
            var buildinfInfo = type.BuildingInfo;
            var defensiveKing = buildinfInfo.DefensiveKind;
            var groupId = buildinfInfo.GroupId;

            string objectType = "forms-buildingInfo-headergeneralTitle";

            // A building with a defensive kind never gets the decoration key, even if its group is
            // a decoration group. Tower and Robot kinds other than type 800 get the defence key;
            // everything else keeps the general key.
            if (defensiveKing != null)
            {
                switch (defensiveKing.Value)
                {
                    case DefensiveKind.Tower:
                    case DefensiveKind.Robot:
                        {
                            if (type.Id != 800)
                                objectType = "forms-buildingInfo-defenceBuilding";
                        }
                        break;
                }
            }
            else
            {
                switch (groupId)
                {
                    case BuildingGroupId.DecorForSector:
                    case BuildingGroupId.DecorForWalls:
                    case BuildingGroupId.DecorForSectorAndWalls:
                    case BuildingGroupId.DecorForLand:
                        objectType = "forms-buildingInfo-decoration";
                        break;
                }
            }

            // The building name is passed as the localization argument whichever key was chosen.
            return Localizer.Instance.Localize(objectType, type.Name);
        }

        public static int GetBuildingPreviewLevel(SceneObject so)
        {
            return GetBuildingPreviewLevel(so.Type, so.Level);
        }

        public static int GetBuildingPreviewLevel(SceneObjectType sot, int level)
        {
            var isDefense = AotFixes.Contains(DefenseBuildings, sot.Id);

            var isResource = AotFixes.Contains(ResourceBuildings, sot.Id);

            var isClicker = AotFixes.Contains(ResourceClickerBuildings, sot.Id);

            // The defense group wins over the other two. Defense buildings show their own level,
            // with level 0 shown as 1. Types in none of the groups return 0.
            var isResourceOrClicker = isDefense || isResource || isClicker;

            if (isResourceOrClicker)
            {
                if (isDefense)
                {
                    return level == 0 ? 1 : level;
                }

                // The two ResourceBuildings types use the steps starting at 1; the three
                // ResourceClickerBuildings types use the steps starting at 2.
                return GetResourceBuildingLevel(isResource ? ResourceBuildingsLevels : ResourceClickersBuildingsLevels, level);
            }

            return 0;
        }

        private static int GetResourceBuildingLevel(int[] arr, int level)
        {
            var levelsCount = arr.Length;
            for (int i = 0; i < levelsCount; i++)
            {
                // && binds tighter than ||, so a level matches step i when it is below the next
                // step, or, at the last step, when it has reached that step. With steps 1, 3, 5,
                // 7, 10: level 4 returns 3, level 0 returns 1 and level 12 returns 10. With steps
                // 2, 3, 5, 7, 10, level 1 returns 2.
                if (i < levelsCount - 1 && level < arr[i+1] || level >= arr[i] && i == levelsCount - 1)
                {
                    return arr[i];
                }
            }
            // With these five-step arrays the loop always returns. This fallback is reached only
            // for an empty array, or a single step above the given level.
            return 1;
        }
    }
}
