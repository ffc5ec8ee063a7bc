/*
 * Serializable, non-generic StateKey over the sector building state enum, so it can serve as the
 * key type of BuildingStateSetter.
 */
using System;
using Assets.Views.Base.Common.Animations;
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.Views.Controls;
using Assets.ViewModel.Controls.MainScene.Sector.Buildings;
using Assets.Views.Common.Animations;

namespace Assets.Views.NGUI.Controls
{
	[Serializable]
	public class BuildingStateKey : StateKey<SectorBuildingInfoContext.BuildingState>
	{
	}
}
