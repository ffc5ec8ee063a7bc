/*
 * Fills the description block of the building info form from a scene object: name, level text,
 * extended description, type id, preview level and resource description. A built object of type
 * 850 also shows an extra text and the user's construction blocks from the invitation data.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Forms.BuildingInfo
{
    public class BuildingDescriptionContext : SimpleContext
    {
        public readonly BoolProperty ShowAdditionalInfo = new BoolProperty();
        public readonly StringProperty CurrentLevel = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Text = new StringProperty();
        public readonly StringProperty ExtraText = new StringProperty();
        public readonly StringProperty AdditionalInfoText = new StringProperty();
        public readonly IntProperty TypeId = new IntProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly ResourcesContext AdditionalResources = new ResourcesContext();

        public void SetDescriptionInfo(UserReadContext user, SceneObject sceneObject)
        {
            Name.Set(sceneObject.Type.Name);
            CurrentLevel.Set(BuildingInfoHelper.GetBuildingLevelString(sceneObject));
            Text.Set(sceneObject.Type.DescriptionExteneded);
            TypeId.Set(sceneObject.TypeId);
            Level.Set(BuildingFormatHelper.GetBuildingPreviewLevel(sceneObject));
            ExtraText.Set(BuildingInfoHelper.GetResourceBuildingDescription(sceneObject));
            // When this is false, AdditionalInfoText and AdditionalResources keep their earlier
            // content.
            ShowAdditionalInfo.Set(sceneObject.TypeId == 850 && sceneObject.IsBuilt);
            if (ShowAdditionalInfo.Value)
            {
                AdditionalInfoText.Set(Localizer.Instance.Localize("forms-buildingInfo-additionalInfoSpecialResourceAvailableQuantity"));
                // Hiding of empty values is turned off before the construction block amount is
                // filled in.
                AdditionalResources.ConstructionBlocks.IsHideEmpty = false;
                AdditionalResources.SetConstructionBlocks(user.Invitation.ConstructionBlocks, true, string.Empty);
            }
        }
    }
}
