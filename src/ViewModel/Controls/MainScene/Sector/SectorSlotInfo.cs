/*
 * Plain data record for one sector slot, holding its id, name, kind, grid position and size in
 * public mutable fields with no behaviour.
 */
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Base.Controls.MainScene.Sector;

namespace Assets.ViewModel.Controls.MainScene.Sector
{
    public class SectorSlotInfo
    {
        public int SlotId;
        public string Name;

        public enum SlotKinds
        {
            Default = 0,
            Decor = 1,
            Robots = 2,
            Turrets = 3,
            Uranium = 4,
            Titanite = 5,
            Credits = 6
        }

        public SlotKinds SlotKind;

        public SectorSlotPos PositionOnSector;
        public SlotSize SlotSize;
    }
}
