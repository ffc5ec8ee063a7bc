namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info
{
    /// <summary>
    /// Rareness of an inventory item, from the most common up.
    /// </summary>
    public enum InventoryItemRareness
    {
        None = 0,
        Common = 1,
        Uncommon = 2,
        Rare = 3,
        Epic = 4
    }
}
