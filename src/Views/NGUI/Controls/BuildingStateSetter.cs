/*
 * Animation state setter keyed by building state through BuildingStateKey and exposed as
 * IBuildingAnimationStateSetter; its behaviour comes from the generic base.
 */
using Assets.Views.Base.Common.Animations;
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.ViewModel.Controls.MainScene.Sector.Buildings;
using Assets.Views.Common.Animations;

namespace Assets.Views.NGUI.Controls
{
	public class BuildingStateSetter : AnimationStateSetter<SectorBuildingInfoContext.BuildingState, BuildingStateKey>,
		IBuildingAnimationStateSetter
	{
	}
}
