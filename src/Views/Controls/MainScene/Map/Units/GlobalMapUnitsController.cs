/*
 * Manages unit views for unit contexts using the generic map items controller unchanged.
 */
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Views.Controls.MainScene.Map.Controls;

namespace Assets.Views.Controls.MainScene.Map.Units
{
	public class GlobalMapUnitsController : GlobalMapItemsController<GlobalMapUnitView, GlobalMapUnitContext>
	{

	}
}
