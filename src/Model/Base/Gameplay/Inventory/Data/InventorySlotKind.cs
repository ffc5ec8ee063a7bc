namespace Assets.Model.Base.Gameplay.Inventory.Data
{
    /// <summary>
    /// Kind of an inventory slot: worn (active), storage, or the temporary storage for new items.
    /// </summary>
    public enum InventorySlotKind
    {
        Active = 0,
        Storage = 1,
        TempStorage = 2
    }
}
