/*
 * Builds the characteristics part of the building info form from one scene object read through a
 * user reference. Set resolves the level, level info and bonus once. It then fills the resource
 * and dependent-object info, computes the description type, and finally fills the bonus rows. The
 * dependents must be filled before the description type, because that computation reads
 * DependentObjExistance.
 */
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.BuildingInfo;

namespace Assets.ViewModel.Forms.BuildingInfo
{
    public class BuildingCharacteristicsContext : SimpleContext
    {
        public readonly IntProperty DescriptionTypeId = new IntProperty();
        public readonly ResourcePerfomanceContext ResourcesInfo = new ResourcePerfomanceContext();
        public readonly BuildingDependentObjContext DependentObjects = new BuildingDependentObjContext();
        public readonly StatueAchievementProgressContext StatueProgress = new StatueAchievementProgressContext();
        public readonly BuildingBonusesContext Bonuses = new BuildingBonusesContext();

        private UserRef<SceneObject> _soRef;


        public void Set(UserReadContext user, UserRef<SceneObject> objectRef,
            BuildingInfoHelper.BuildingStateType buldingStateType)
        {
            // A null reference leaves every part unchanged, including the stored reference.
            if(objectRef.IsNull)
                return;
            // Stored before SetSateDependentInfo, which passes it on to ResourcesInfo.
            _soRef = objectRef;
            var sceneObject = objectRef.Get(user);
            int level = BuildingInfoHelper.GetBuildingLevel(sceneObject);
            var levelInfo = sceneObject.Type.BuildingInfo.GetLevelInfo(level);
            var bonus = BuildingBonus.GetBonus(sceneObject.Type, level);
            var bonusType = BuildingInfoHelper.GetBuildingBonusType(sceneObject, bonus);

            SetSateDependentInfo(sceneObject, levelInfo, buldingStateType, bonusType);

            var functionalType = BuildingInfoHelper.GetBuildingFunctionalType(sceneObject);
            var descriptionType = BuildingInfoHelper.GetBuildingDescriptionType(sceneObject, level, bonusType,
                DependentObjects.DependentObjExistance, functionalType, buldingStateType);
            DescriptionTypeId.Set((int) descriptionType);

            Bonuses.Set(sceneObject, level, bonus, bonusType);
        }

        private void SetSateDependentInfo(SceneObject sceneObject, BuildingLevelInfo levelInfo,
            BuildingInfoHelper.BuildingStateType buildingStateType, BuildingInfoHelper.BuildingBonusType bonusType)
        {
            var buildingTypeInfo = sceneObject.Type.BuildingInfo;
            // Resource info is set only for a built resource building that has resources at this
            // level. Otherwise ResourcesInfo keeps its earlier content.
            if (sceneObject.IsBuilt && buildingTypeInfo.IsResource && levelInfo.Resources != null)
            {
                ResourcesInfo.Set(_soRef);
            }
            // Dependents are listed only for an unlocked building, using the object's own Level
            // rather than the computed level. In other states the old list stays and still feeds
            // the description type.
            if (buildingStateType == BuildingInfoHelper.BuildingStateType.Unlocked)
                DependentObjects.Set(sceneObject.Type, sceneObject.Level,
                    BuildingInfoHelper.GetGependentObjectsType(bonusType));
        }
    }
}
