/*
 * Chooses which info context a sector building slot uses, with one building type sent to a custom
 * dragon context. GetCurrentNeededContextType returns Default for a missing slot or an empty slot,
 * and Custom for building type 1000 on a standard slot. Every other case is left to the base
 * class. CreateNewContext reads ContextType, so it builds a SectorBuildingDragonContext only when
 * ContextType holds Custom.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Controls.MainScene.Sector.Buildings;

namespace Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings
{
    public class StormfallSectorBuildingContext : SectorBuildingContext
    {
        /// <summary>
        /// Building type id compared with building.TypeId to select the Custom context.
        /// </summary>
        private const int HideoutBuildingTypeId = 1000;

        public StormfallSectorBuildingContext()
        {
            
        }

        public StormfallSectorBuildingContext(SectorBuildingContextType startType) : base(startType) {}

        protected override SectorBuildingContextType GetCurrentNeededContextType(UserReadContext user, SlotInfo slot)
        {
            // A null slot returns before the sector lookup, so slot.Id is never read on null.
            if(slot == null)
            {
                return SectorBuildingContextType.Default;
            }

            var building = user.Sector.GetBuildingOnSlot(slot.Id);
            if(building == null)
            {
                return SectorBuildingContextType.Default;
            }

            // Both tests must pass: the same building type on any other slot kind falls through to
            // the base decision.
            if(slot.KindId == SlotKindId.Standard && building.TypeId == HideoutBuildingTypeId)
            {
                return SectorBuildingContextType.Custom;
            }

            return base.GetCurrentNeededContextType(user, slot);
        }

        protected override SectorBuildingInfoContext CreateNewContext()
        {
            // Any context type other than Custom, including Default, is built by the base class.
            if(ContextType == SectorBuildingContextType.Custom)
            {
                return new SectorBuildingDragonContext();
            }

            return base.CreateNewContext();
        }
    }
}
