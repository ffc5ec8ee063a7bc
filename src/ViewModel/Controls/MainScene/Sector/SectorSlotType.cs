/*
 * Sector slot kinds; Undefined is 0, the default.
 */
namespace Assets.ViewModel.Controls.MainScene.Sector
{
    public enum SectorSlotType
    {
        Undefined,
        EmptySlot,
        Building
    }
}
