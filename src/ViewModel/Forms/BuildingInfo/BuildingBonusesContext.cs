/*
 * Fills the current and next level bonus rows of a building and records the bonus type as an int.
 * The row setter is chosen by scene object type id: 107 uses the functional form, 800 the
 * extractor rig form, and any other id the general form. The next level row is filled only for a
 * built, upgradeable object, using the bonus of its NextLevel.
 */
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Forms.BuildingInfo
{
    public class BuildingBonusesContext : SimpleContext
    {
        public readonly BuildingBonusContext CurrLevelBonus = new BuildingBonusContext();
        public readonly BuildingBonusContext NextLevelBonus = new BuildingBonusContext();
        public readonly IntProperty BonusTypeId = new IntProperty();

        /// <summary>
        /// The level selects the level info that the resource production check reads.
        /// </summary>
        public void Set(SceneObject sceneObject, int level, BuildingBonus bonus,
            BuildingInfoHelper.BuildingBonusType type)
        {
            var levelInfo = sceneObject.Type.BuildingInfo.GetLevelInfo(level);
            SetBonusInfo(sceneObject, levelInfo, bonus);
            BonusTypeId.Set((int) type);
        }

        private void SetBonusInfo(SceneObject sceneObject, BuildingLevelInfo levelInfo, BuildingBonus bonus)
        {
            var buildingTypeInfo = sceneObject.Type.BuildingInfo;
            // Read only in the default branch.
            bool isResourceProduction = sceneObject.Type.IsBuilding && buildingTypeInfo.IsResource &&
                                        levelInfo.Resources != null;
            // When this is false, the next level row is not touched and keeps its earlier content.
            bool nextLevelBonusExist = sceneObject.IsUpgradeable && sceneObject.IsBuilt;


            switch (sceneObject.TypeId)
            {
                case 107:
                    CurrLevelBonus.SetFunctionalBonus(bonus);
                    if (nextLevelBonusExist)
                    {
                        NextLevelBonus.SetFunctionalBonus(BuildingBonus.GetBonus(sceneObject.Type,
                            sceneObject.NextLevel));
                    }
                    break;
                case 800:
                    // A broken 800 object returns before either row is set, so both keep their old
                    // content. Set still updates BonusTypeId afterwards.
                    if (sceneObject.BuildingInfo.Broken)
                        return;
                    CurrLevelBonus.SetExtractorRigBonus(bonus);

                    if (nextLevelBonusExist)
                    {
                        NextLevelBonus.SetExtractorRigBonus(BuildingBonus.GetBonus(sceneObject.Type,
                            sceneObject.NextLevel));
                    }
                    break;
                default:
                    CurrLevelBonus.Set(bonus, isResourceProduction);
                    if (nextLevelBonusExist)
                        NextLevelBonus.Set(BuildingBonus.GetBonus(sceneObject.Type, sceneObject.NextLevel),
                            isResourceProduction);
                    break;
            }
        }
    }
}
