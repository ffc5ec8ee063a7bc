/*
 * Move target with a nullable building and a nullable slot; both are null in a default instance.
 */
using Assets.ViewModel.Common.Contextes;

namespace Assets.ViewModel.Controls.MainScene.Sector
{
    public struct SectorMovingTarget
    {
        public long? MoveToBuilding;
        public int? MoveToSlot;
    }
}
