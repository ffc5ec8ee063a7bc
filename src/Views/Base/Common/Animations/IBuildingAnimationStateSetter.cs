using Assets.ViewModel.Controls.MainScene.Sector.Buildings;

namespace Assets.Views.Base.Common.Animations
{
    /// <summary>
    /// The part of a building's content that shows the building state.
    /// </summary>
    public interface IBuildingAnimationStateSetter
    {
        void SetState(SectorBuildingInfoContext.BuildingState state);
        void SetStateDeferred(SectorBuildingInfoContext.BuildingState state);
    }
}
