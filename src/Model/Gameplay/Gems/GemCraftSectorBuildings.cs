using Assets.Model.Gameplay.Common.SceneObjectTypes;

namespace Assets.Model.Gameplay.Gems
{
    /// <summary>
    /// The sector buildings that work with gems.
    /// </summary>
    public enum GemCraftSectorBuildings
    {
        GemCraftingLab = BuildingTypeId.BuildingIdGemsLab
    }
}
