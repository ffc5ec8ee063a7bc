/*
 * Classifies a scene object's building for the building info form and builds a few display strings
 * from it. It works out the building's state (locked, unlocked, needing an achievement, built),
 * its functional kind, its bonus display mode, which description variant to use and which
 * construction panel to show. The state, function and bonus results are parameters of
 * GetBuildingDescriptionType and GetConstructionInfoType, so callers must obtain those values
 * first. Several helpers pick the level the same way: a built object uses its current Level and an
 * unbuilt one uses its NextLevel. Nothing is cached; every method reads only the passed
 * SceneObject, its type info and the localizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;

using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.BuildingInfo;

namespace Assets.Model.Base.Common.Misc
{
    public static class BuildingInfoHelper
    {
        public enum BuildingStateType
        {
            Locked,
            Unlocked,
            LockedRequireAchievement,
            Build
        }

        public enum BuildingFunctionType
        {
            Regular,
            Decor,
            Defense,
            Military
        }

        public enum BuildingConstructionInfoType
        {
            ConstructionInfo,
            RequiredInfo,
            None
        }

        public enum BuildingDescriptionType
        {
            BonusWithDependences,
            BonusWithoutDependences,
            DependencesWithoutBonus,
            ResourceWithStorage,
            None
        }

        public enum BuildingBonusType
        {
            CurrentLevel,
            CurrentAndNextLevel,
            None
        }

        /// <summary>
        /// Slot kind is checked before the flags, so an object in a decor, gate, robot or turret
        /// slot reports Defense even when IsDecor is set. Among the flags, IsDecor wins over
        /// IsMilitary.
        /// </summary>
        public static BuildingFunctionType GetBuildingFunctionalType(SceneObject so)
        {
            BuildingTypeInfo buildingInfo = so.Type.BuildingInfo;
            if (buildingInfo.SlotKind == SlotKindId.Decor || buildingInfo.SlotKind == SlotKindId.Gate ||
                buildingInfo.SlotKind == SlotKindId.Robots || buildingInfo.SlotKind == SlotKindId.Turrets)
                return BuildingFunctionType.Defense;
            if (buildingInfo.IsDecor)
                return BuildingFunctionType.Decor;
            if (buildingInfo.IsMilitary)
                return BuildingFunctionType.Military;

            return BuildingFunctionType.Regular;
        }

        /// <summary>
        /// Checks run in priority order and the first match wins. A built resource building with a
        /// positive storage limit at the given level returns ResourceWithStorage whatever the other
        /// arguments are. Type id 151 forces BonusWithoutDependences once the earlier checks fail.
        /// Example: dependentObjExistance true, bonusType CurrentLevel and stateType Build fail the
        /// second check because the object is built. They fail the third because dependents exist,
        /// and the fourth because it is built, so the result is None.
        /// </summary>
        public static BuildingDescriptionType GetBuildingDescriptionType(SceneObject sceneObject, int level, BuildingBonusType bonusType,
            bool dependentObjExistance, BuildingFunctionType functionType, BuildingStateType stateType)
        {
            BuildingTypeInfo buildingTypeInfo = sceneObject.Type.BuildingInfo;
            // GetLevelInfo can return null here, which is why the null test comes before
            // LocalStorageLimit is read.
            BuildingLevelInfo levelInfo = buildingTypeInfo.GetLevelInfo(level);
            if (buildingTypeInfo.IsResource && levelInfo != null && levelInfo.LocalStorageLimit != null && levelInfo.LocalStorageLimit.GetAny() > 0 && sceneObject.IsBuilt)
                return BuildingDescriptionType.ResourceWithStorage;

            if (dependentObjExistance && bonusType != BuildingBonusType.None && stateType != BuildingStateType.Build)
                return BuildingDescriptionType.BonusWithDependences;

            if ((!dependentObjExistance && bonusType != BuildingBonusType.None) || sceneObject.TypeId == 151)
                return BuildingDescriptionType.BonusWithoutDependences;

            if (dependentObjExistance && functionType == BuildingFunctionType.Military && stateType != BuildingStateType.Build)
                return BuildingDescriptionType.DependencesWithoutBonus;

            return BuildingDescriptionType.None;
        }

        /// <summary>
        /// Any bonus type other than None maps to Dependences, and None maps to
        /// DependencesAndBonus.
        /// </summary>
        public static BuildingDependentObjContext.DependentObjectsType GetGependentObjectsType(BuildingBonusType bonusType)
        {
            return bonusType != BuildingBonusType.None ?
                BuildingDependentObjContext.DependentObjectsType.Dependences :
                BuildingDependentObjContext.DependentObjectsType.DependencesAndBonus;
        }

        /// <summary>
        /// The achievement requirement is checked first, so it takes precedence over other missing
        /// objects. missingAchievementId is set only in that case, taken from the first achievement
        /// entry; on every other path it stays null.
        /// </summary>
        public static BuildingStateType GetBuildingStateType(UserReadContext user, SceneObject so, out int? missingAchievementId)
        {
            missingAchievementId = null;

            if (so.Buyable.MissingObjects != null)
            { 
                var achievementObj = so.Buyable.MissingObjects.FirstOrDefault(mo => mo.RequiredType == RequiredType.Achievement);
                if (achievementObj != null)
                {
                    missingAchievementId = achievementObj.TypeId;
                    return BuildingStateType.LockedRequireAchievement;
                }
            }

            // Any non-null MissingObjects collection gives Locked, even an empty one. Only a null
            // collection lets the built flag decide.
            if (so.Buyable.MissingObjects != null)
                return BuildingStateType.Locked;

            return so.IsBuilt ? BuildingStateType.Build : BuildingStateType.Unlocked;
        }

        /// <summary>
        /// Returns None when the bonus is null, or when it has no name, an empty value and
        /// resources that are null or within double.Epsilon of zero. Type id 151 skips this test
        /// and always gets a level-based bonus type from the overload.
        /// </summary>
        public static BuildingBonusType GetBuildingBonusType(SceneObject sceneObject, BuildingBonus bonus)
        {
            if (sceneObject.TypeId != 151 &&
                (bonus == null || ((bonus.Name == null && string.IsNullOrEmpty(bonus.Value) && (bonus.Resources == null || Math.Abs(bonus.Resources.GetAny()) <= double.Epsilon)))))
                return BuildingBonusType.None;

            return GetBuildingBonusType(sceneObject);
        }

        /// <summary>
        /// CurrentAndNextLevel needs the object to be both upgradeable and built. An unbuilt
        /// object, or a built one at its final level, shows only the current level.
        /// </summary>
        public static BuildingBonusType GetBuildingBonusType(SceneObject sceneObject)
        {
            return sceneObject.IsUpgradeable && sceneObject.IsBuilt ?
                BuildingBonusType.CurrentAndNextLevel :
                BuildingBonusType.CurrentLevel;
        }

        /// <summary>
        /// Restored mode hides the construction panel whatever the state. A built object shows
        /// construction info only if it is upgradeable or broken; a built, intact, non-upgradeable
        /// object gets None.
        /// </summary>
        public static BuildingConstructionInfoType GetConstructionInfoType(SceneObject sceneObject, BuildingStateType stateType, BuildingInfoTabContext.Mode mode)
        {
            if (mode == BuildingInfoTabContext.Mode.Restored)
                return BuildingConstructionInfoType.None;

            if (stateType == BuildingStateType.Unlocked ||
                (stateType == BuildingStateType.Build && (sceneObject.IsUpgradeable || sceneObject.BuildingInfo.Broken)) ||
                stateType == BuildingStateType.LockedRequireAchievement)
                return BuildingConstructionInfoType.ConstructionInfo;

            if (stateType == BuildingStateType.Locked)
                return BuildingConstructionInfoType.RequiredInfo;

            return BuildingConstructionInfoType.None;
        }

        /// <summary>
        /// When sot is 110, every item except the last gets needHideBottomLine set; for any other
        /// sot no item does. Example: three items with sot 110 give true, true, false.
        /// requiredObjects.Count() runs once per item. ToList creates the contexts immediately
        /// rather than on each enumeration.
        /// </summary>
        public static IEnumerable<RelatedObjItemContext> GetRequiredObjList(ICollection<RequiredObject> requiredObjects, long sot)
        {
            return requiredObjects.Select((item, i) =>
            {
                RelatedObjItemContext result = new RelatedObjItemContext();
                bool needHideBottomLine = i != requiredObjects.Count() - 1 && sot == 110L;

                result.Set(item, needHideBottomLine);

                return result;
            }).ToList();
        }

        /// <summary>
        /// Returns a localization key rather than localized text, so the caller must localize it.
        /// </summary>
        public static string GetRequiredObjectsTitle(SceneObject sceneObject)
        {
            return sceneObject.IsBuilt ? "forms-buildingInfo-requiredForUpgrade" : "forms-buildingInfo-required";
        }

        /// <summary>
        /// An unbuilt object at level 0 reads troop data from level 1. A built object reads it from
        /// its own current level info.
        /// </summary>
        public static int? GetTroopTypeId(SceneObject so, BuildingTypeInfo buildingInfo)
        {
            return so.Level == 0 ? buildingInfo.GetLevelInfo(1).TroopsTypeId : so.GetBuildingLevelInfo().TroopsTypeId;
        }

        /// <summary>
        /// Defence buttons show only for a built defensive building whose defensive kind is Robot
        /// and that has no construction in progress.
        /// </summary>
        public static bool GetDefenceButtonsVisibility(SceneObject sceneObject, BuildingTypeInfo buildingInfo, BuildingStateType buildingState)
        {
            return buildingState == BuildingStateType.Build && buildingInfo.IsDefensive && buildingInfo.DefensiveKind == DefensiveKind.Robot && !sceneObject.ConstructionInfo.IsInProgress;
        }

        /// <summary>
        /// Mirrors the first test in GetBuildingDescriptionType, but it uses the object's own Level
        /// and a non-empty storage limit instead of a positive amount.
        /// </summary>
        public static bool IsResourceClicker(SceneObject sceneObject)
        {
            var typeInfo = sceneObject.Type.BuildingInfo;
            var levelInfo = typeInfo.GetLevelInfo(sceneObject.Level);

            return typeInfo.IsResource &&
                    levelInfo != null &&
                    levelInfo.LocalStorageLimit != null &&
                    !levelInfo.LocalStorageLimit.IsEmpty() &&
                    sceneObject.IsBuilt;
        }

        /// <summary>
        /// Bunker and logistics center each get their own text. Any other type that reaches the
        /// switch has passed IsResourceClicker and gets the resource production text. All remaining
        /// buildings get an empty string.
        /// </summary>
        public static string GetResourceBuildingDescription(SceneObject sceneObject)
        {
            if (sceneObject.TypeId != BuildingTypeId.BuildingIdBunker &&
                !IsResourceClicker(sceneObject) &&
                sceneObject.TypeId != BuildingTypeId.BuildingIdLogisticsCenter)
                return string.Empty;

            switch (sceneObject.TypeId)
            {
                case BuildingTypeId.BuildingIdBunker:
                {
                    return Localizer.Instance.Localize("forms-buildingInfo-bunkerRecommendation");
                }

                case BuildingTypeId.BuildingIdLogisticsCenter:
                {
                    return Localizer.Instance.Localize("forms-buildingInfo-logisticCenterExtraText");
                }

                default:
                {
                    return Localizer.Instance.Localize("forms-buildingInfo-resourceProduction-description");
                }
            }
        }

        public static int GetBuildingLevel(SceneObject sceneObject)
        {
            return sceneObject.IsBuilt ? sceneObject.Level : sceneObject.NextLevel;
        }

        /// <summary>
        /// Empty for unbuilt objects and for types with fewer than one level. Example: a building
        /// at level 3 with MaxLevel 10 gives the localized level word followed by "3/10".
        /// </summary>
        public static string GetBuildingLevelString(SceneObject sceneObject)
        {
            if (!sceneObject.IsBuilt || sceneObject.Type.SaleableInfo.LevelsCount < 1)
                return string.Empty;

            string levelString = Localizer.Instance.Localize("forms-buildingInfo-level");
            return string.Format("{0} {1}/{2}", levelString, sceneObject.Level, sceneObject.MaxLevel);
        }

        /// <summary>
        /// The stored amount is cast to long, which truncates any fraction, and the limit is
        /// printed as returned. Example: 41.7 stored with a limit of 100 gives "41 / 100".
        /// </summary>
        public static string GetProducedResourcesString(SceneObject sceneObject, BuildingLevelInfo buildingLevelInfo)
        {
            return string.Format("{0} / {1}", (long)sceneObject.BuildingInfo.LocalStorage.GetAny(), buildingLevelInfo.LocalStorageLimit.GetAny());
        }

        /// <summary>
        /// A zero remaining time means the storage is already full, so the localized full message
        /// replaces the duration. Both strings are built before the choice is made.
        /// </summary>
        public static string GetStorageFillingLeftTimeString(TimeSpan time)
        {
            string timeValueStr = DateFormatHelper.GetDateTimeString(time, DateFormatModes.Full);
            string fullStorageString = Localizer.Instance.Localize("forms-buildingInfo-resourseBuilding-storageIsFull");

            return (time == TimeSpan.Zero) ? fullStorageString : timeValueStr;
        }

        /// <summary>
        /// Returns null when the chosen level exceeds the number of level infos. Example: NextLevel
        /// 11 on a type with 10 level infos gives null.
        /// </summary>
        public static BuildingLevelInfo GetBuildingLevelInfo(SceneObject sceneObject)
        {
            int level = sceneObject.IsBuilt ? sceneObject.Level : sceneObject.NextLevel;

            if (level > sceneObject.Type.BuildingInfo.LevelInfos.Length)
                return null;

            return sceneObject.Type.BuildingInfo.GetLevelInfo(level);
        }
    }
}
