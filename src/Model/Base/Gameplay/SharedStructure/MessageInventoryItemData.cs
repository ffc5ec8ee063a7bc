namespace Assets.Model.Base.Gameplay.SharedStructure
{
    /// <summary>
    /// An inventory item as a message reports it, for a reward entry. No caller reads its fields
    /// yet, so it declares none.
    /// </summary>
    public class MessageInventoryItemData
    {
    }
}
