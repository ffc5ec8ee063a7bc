/*
 * Turns a building's type data, level data and ownership state into the display categories that a
 * building info form uses, as small enums, localization keys or formatted strings. Most methods
 * are independent classifiers, but several take the output of another as input.
 * GetBuildingStateType and GetBuildingBonusType feed GetBuildingDescriptionType and
 * GetConstructionInfoType, and GetBuildingFunctionalType supplies the function type. A level is
 * resolved the same way throughout: an unbuilt building uses its next level and a built one its
 * current level. Nothing here keeps state between calls.
 */
namespace Assets.Model.Common.Misc
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Assets.Model.Common.Localization;
    using Assets.Model.Gameplay;
    using Assets.Model.Gameplay.Common;
    using Assets.Model.Gameplay.Common.SceneObjects;
    using Assets.Model.Gameplay.Common.SceneObjectTypes;
    using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
    using Assets.Model.Gameplay.Locations;
    using Assets.ViewModel.Common.Contextes.Core;
    using Assets.ViewModel.Controls;
    using Assets.ViewModel.Forms.BuildingInfo;

    public static class BuildingInfoHelper
    {
        public static BuildingFunctionType GetBuildingFunctionalType(SceneObject so)
        {
            // A null SlotKind passes every clause of the test below, because each clause is also
            // true when the value is missing. Such buildings are classified by the IsDecor and
            // IsMilitary flags.
            BuildingTypeInfo buildingInfo = so.Type.BuildingInfo;
            SlotKindId? slotKind = buildingInfo.SlotKind;
            // Decor, Gate, Robots and Turrets slot kinds all map to Defense, even when IsDecor is
            // also set. Any other slot kind is classified by the flags, and IsDecor is checked
            // before IsMilitary.
            if ((((slotKind.GetValueOrDefault() != SlotKindId.Decor) || (slotKind == null)) && ((slotKind.GetValueOrDefault() != SlotKindId.Gate) || (slotKind == null))) && (((slotKind.GetValueOrDefault() != SlotKindId.Robots) || (slotKind == null)) && ((slotKind.GetValueOrDefault() != SlotKindId.Turrets) || (slotKind == null))))
            {
                return (!buildingInfo.IsDecor ? (!buildingInfo.IsMilitary ? BuildingFunctionType.Regular : BuildingFunctionType.Military) : BuildingFunctionType.Decor);
            }
            return BuildingFunctionType.Defense;
        }

        public static BuildingDescriptionType GetBuildingDescriptionType(SceneObject sceneObject, int level, BuildingBonusType bonusType, bool dependentObjExistance, BuildingFunctionType functionType, BuildingStateType stateType)
        {
            BuildingTypeInfo buildingInfo = sceneObject.Type.BuildingInfo;
            // Uses the level the caller passes, which may be null if the level has no info. Every
            // later use of levelInfo is guarded against null.
            BuildingLevelInfo levelInfo = buildingInfo.GetLevelInfo(level);
            // Checks run in priority order and the first match wins. A built resource building
            // with a positive storage limit at this level is ResourceWithStorage, whatever its
            // bonus.
            if (((buildingInfo.IsResource && (levelInfo != null)) && ((levelInfo.LocalStorageLimit != null) && (levelInfo.LocalStorageLimit.GetAny() > 0.0))) && sceneObject.IsBuilt)
            {
                return BuildingDescriptionType.ResourceWithStorage;
            }
            // A built building that has dependents and a bonus fails this test and the next one,
            // and ends as None. For example, dependents true, bonus CurrentLevel and state Build
            // gives None.
            if ((dependentObjExistance && (bonusType != BuildingBonusType.None)) && (stateType != BuildingStateType.Build))
            {
                return BuildingDescriptionType.BonusWithDependences;
            }
            if (!dependentObjExistance && (bonusType != BuildingBonusType.None))
            {
                return BuildingDescriptionType.BonusWithoutDependences;
            }
            // Only military buildings get a dependents-only description, and only when they are
            // not built.
            if ((dependentObjExistance && (functionType == BuildingFunctionType.Military)) && (stateType != BuildingStateType.Build))
            {
                return BuildingDescriptionType.DependencesWithoutBonus;
            }
            return BuildingDescriptionType.None;
        }

        public static BuildingDependentObjContext.DependentObjectsType GetGependentObjectsType(BuildingBonusType bonusType)
        {
            // A building with any bonus treats its dependent objects as Weak. A building with no
            // bonus treats them as Strong.
            return (bonusType != BuildingBonusType.None) ? BuildingDependentObjContext.DependentObjectsType.Weak : BuildingDependentObjContext.DependentObjectsType.Strong;
        }

        public static BuildingStateType GetBuildingStateType(UserReadContext user, SceneObject so, out int? missingAchievementId)
        {
            missingAchievementId = new int?();
            // An achievement requirement takes precedence over other missing objects, and its
            // TypeId is reported through the out parameter. The out value stays null in every
            // other case.
            if (so.Buyable.MissingObjects != null)
            {
                RequiredObject missingAchievement = so.Buyable.MissingObjects.FirstOrDefault<RequiredObject>(mo => mo.RequiredType == RequiredType.Achievement);
                if (missingAchievement != null)
                {
                    missingAchievementId = new int?(missingAchievement.TypeId);
                    return BuildingStateType.LockedRequireAchievement;
                }
            }
            // Any non-null MissingObjects collection counts as Locked here, including an empty
            // one.
            if (so.Buyable.MissingObjects != null)
            {
                return BuildingStateType.Locked;
            }
            if (!so.IsBuilt)
            {
                return BuildingStateType.Unlocked;
            }
            return BuildingStateType.Build;
        }

        public static BuildingBonusType GetBuildingBonusType(SceneObject sceneObject, BuildingBonus bonus)
        {
            // A bonus counts only if it has a name, a non-empty value, or resources whose
            // magnitude exceeds double.Epsilon. When it counts, the bonus type depends only on the
            // building state, through the overload below.
            return ((bonus != null) && (((bonus.Name != null) || !string.IsNullOrEmpty(bonus.Value)) || ((bonus.Resources != null) && (Math.Abs(bonus.Resources.GetAny()) > double.Epsilon)))) ? GetBuildingBonusType(sceneObject) : BuildingBonusType.None;
        }

        public static BuildingBonusType GetBuildingBonusType(SceneObject sceneObject)
        {
            // Only a building that is both built and upgradeable gets the next-level column. An
            // unbuilt building shows only its current level.
            return ((sceneObject.IsUpgradeable && sceneObject.IsBuilt) ? BuildingBonusType.CurrentAndNextLevel : BuildingBonusType.CurrentLevel);
        }

        public static BuildingConstructionInfoType GetConstructionInfoType(SceneObject sceneObject, BuildingStateType stateType, BuildingInfoContext.BuildingInfoMode mode)
        {
            // ForFlashcut mode suppresses the construction block before the state is even
            // considered.
            if (mode == BuildingInfoContext.BuildingInfoMode.ForFlashcut)
            {
                return BuildingConstructionInfoType.None;
            }
            // A built building that cannot be upgraded falls through both checks and gets None.
            if ((stateType == BuildingStateType.Unlocked) || (((stateType == BuildingStateType.Build) && sceneObject.IsUpgradeable) || (stateType == BuildingStateType.LockedRequireAchievement)))
            {
                return BuildingConstructionInfoType.ConstructionInfo;
            }
            if (stateType == BuildingStateType.Locked)
            {
                return BuildingConstructionInfoType.RequiredInfo;
            }
            return BuildingConstructionInfoType.None;
        }

        public static IEnumerable<RelatedObjItemContext> GetRequiredObjList(ICollection<RequiredObject> requiredObjects, long sot)
        {
            return requiredObjects.Select<RequiredObject, RelatedObjItemContext>((item, i) =>
            {
                RelatedObjItemContext itemContext = new RelatedObjItemContext();
                // The flag is true for every item except the last, and only when the type id is
                // the command center. For example, three requirements on the command center give
                // true, true, false, and on any other building give false three times. ToList
                // builds the contexts once, so repeated enumeration reuses them.
                itemContext.Set(item, (i != (requiredObjects.Count - 1)) && (sot == BuildingTypeId.BuildingIdCommandCenter));
                return itemContext;
            }).ToList<RelatedObjItemContext>();
        }

        public static string GetRequiredObjectsTitle(SceneObject sceneObject)
        {
            // Returns a localization key, not localized text. The caller must still localize it.
            return (sceneObject.IsBuilt ? "forms-buildingInfo-requiredForUpgrade" : "forms-buildingInfo-required");
        }

        public static int? GetTroopTypeId(SceneObject so, BuildingTypeInfo buildingInfo)
        {
            // A level 0 building has no current level data, so the troop type is read from the
            // level 1 info.
            return (so.Level == 0) ? buildingInfo.GetLevelInfo(1).TroopsTypeId : so.GetBuildingLevelInfo().TroopsTypeId;
        }

        public static bool GetDefenceButtonsVisibility(SceneObject sceneObject, BuildingTypeInfo buildingInfo, BuildingStateType buildingState)
        {
            // Only a built building that is defensive, of the Robot kind and not currently under
            // construction shows the buttons.
            if ((buildingState == BuildingStateType.Build) && buildingInfo.IsDefensive)
            {
                DefensiveKind? defensiveKind = buildingInfo.DefensiveKind;
                if ((defensiveKind.GetValueOrDefault() == DefensiveKind.Robot) && (defensiveKind != null))
                {
                    return !sceneObject.ConstructionInfo.IsInProgress;
                }
            }
            return false;
        }

        public static bool IsResourceClicker(SceneObject sceneObject)
        {
            BuildingTypeInfo buildingInfo = sceneObject.Type.BuildingInfo;
            BuildingLevelInfo levelInfo = buildingInfo.GetLevelInfo(sceneObject.Level);
            // Same test as the ResourceWithStorage branch above, but it uses the building's own
            // current level and compares the limit with Resources.Zero instead of checking that
            // GetAny is positive.
            return (((buildingInfo.IsResource && (levelInfo != null)) && ((levelInfo.LocalStorageLimit != null) && !levelInfo.LocalStorageLimit.Equals(Resources.Zero))) && sceneObject.IsBuilt);
        }

        public static string GetResourceBuildingDescription(SceneObject sceneObject)
        {
            // Returns an empty string for every building that is not a bunker, a logistics center
            // or a resource clicker.
            if ((sceneObject.TypeId != BuildingTypeId.BuildingIdBunker) && (!IsResourceClicker(sceneObject) && (sceneObject.TypeId != BuildingTypeId.BuildingIdLogisticsCenter)))
            {
                return string.Empty;
            }
            // Bunker and logistics center get their own texts even if they would also pass
            // IsResourceClicker. Only the remaining clickers reach the default case.
            switch (sceneObject.TypeId)
            {
                case BuildingTypeId.BuildingIdBunker:
                    return Localizer.Instance.Localize("forms-buildingInfo-bunkerRecommendation");

                case BuildingTypeId.BuildingIdLogisticsCenter:
                    return Localizer.Instance.Localize("forms-buildingInfo-logisticCenterExtraText");

                default:
                    return Localizer.Instance.Localize("forms-buildingInfo-resourceProduction-description");
            }
        }

        public static int GetBuildingLevel(SceneObject sceneObject)
        {
            return (!sceneObject.IsBuilt ? sceneObject.NextLevel : sceneObject.Level);
        }

        public static string GetBuildingLevelString(SceneObject sceneObject)
        {
            // Returns empty for unbuilt buildings and for types with no levels. Otherwise it
            // gives, for example, the localized level label followed by "3/10" for level 3 of 10.
            if (!sceneObject.IsBuilt || (sceneObject.Type.SaleableInfo.LevelsCount < 1))
            {
                return string.Empty;
            }
            string levelLabel = Localizer.Instance.Localize("forms-buildingInfo-level");
            object[] formatArgs = new object[] { levelLabel, sceneObject.Level, sceneObject.MaxLevel };
            return string.Format("{0} {1}/{2}", formatArgs);
        }

        public static string GetProducedResourcesString(SceneObject sceneObject, BuildingLevelInfo buildingLevelInfo)
        {
            double storedAmount = sceneObject.BuildingInfo.LocalStorage.GetAny();
            // The stored amount is cut to a whole number and the limit is not. For example, 123.7
            // stored against a limit of 500 gives "123 / 500".
            object[] formatArgs = new object[] { (long) storedAmount, buildingLevelInfo.LocalStorageLimit.GetAny() };
            return string.Format("{0} / {1}", formatArgs);
        }

        public static string GetStorageFillingLeftTimeString(TimeSpan time)
        {
            string dateTimeString = DateFormatHelper.GetDateTimeString(time, DateFormatModes.Full, false, false);
            string storageIsFullText = Localizer.Instance.Localize("forms-buildingInfo-resourseBuilding-storageIsFull");
            // Both strings are built before the choice is made. A zero time means the storage is
            // already full.
            return ((time == TimeSpan.Zero) ? storageIsFullText : dateTimeString);
        }

        public static BuildingLevelInfo GetBuildingLevelInfo(SceneObject sceneObject)
        {
            // Returns null when the resolved level is above the number of level entries. A level
            // equal to the count is still looked up.
            int level = sceneObject.IsBuilt ? sceneObject.Level : sceneObject.NextLevel;
            if (level > sceneObject.Type.BuildingInfo.LevelInfos.Length)
            {
                return null;
            }
            return sceneObject.Type.BuildingInfo.GetLevelInfo(level);
        }

        public enum BuildingBonusType
        {
            CurrentLevel,
            CurrentAndNextLevel,
            None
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

        public enum BuildingFunctionType
        {
            Regular,
            Decor,
            Defense,
            Military
        }

        /// <summary>
        /// Build means the building exists on the map. The other three values describe buildings
        /// that are not built yet.
        /// </summary>
        public enum BuildingStateType
        {
            Locked,
            Unlocked,
            LockedRequireAchievement,
            Build
        }

        /// <summary>
        /// Instant upgrade needs the feature and a building that can be bought instantly
        /// (BuyingWrapper.CheckIfInstantUpgradeIsAvailable).
        /// </summary>
        public static bool IsInstantUpgradeAvailable(UserReadContext user, SceneObject so)
        {
            // The feature flag is checked first, so the wrapper is not called when instant buying
            // is off.
            return AppModel.Settings.Features.InstantBuyingEnabled
                && Assets.Model.Base.Gameplay.Users.BuyingWrapper.CheckIfInstantUpgradeIsAvailable(so);
        }
    }
}
