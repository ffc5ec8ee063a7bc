/*
 * Sector slot contents; 0 means Undefined.
 */
namespace Assets.ViewModel.Base.Controls.MainScene.Sector {
  public enum SectorSlotType {
    Undefined = 0,
    EmptySlot = 1,
    Building = 2
  }
}
