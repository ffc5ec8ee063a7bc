namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info
{
    /// <summary>
    /// Group of an inventory item, as numbered in static data.
    /// </summary>
    public enum InventoryItemGroup
    {
    }
}
