/*
 * Tower-mode variant of the global map items controller: it adds a separate scroll view for towers
 * and refreshes each tower view's name on update.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Controls.MainScene.Map.Controls;
using Assets.Views.Controls.MainScene.Map;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel;

namespace Assets.Views.Base.Controls.MainScene.Map.Towers
{
	public class GlobalMapTowerLocationsController : GlobalMapItemsController<GlobalMapTowerLocationView, GlobalMapTowerLocationContext>
	{
		public GlobalMapScrollViewController ScrollViewTower;

		protected static bool IsTowersMode
		{
			get { return AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.Value == GlobalMapContext.GlobalMapStates.Towers; }
		}

		public override GlobalMapScrollViewController CurrentScrollView
		{
			// Only while the map is in Towers mode is the tower scroll view used; in any other
			// mode the base choice applies.
			get { return IsTowersMode ? ScrollViewTower : base.CurrentScrollView; }
		}


		protected override void OnViewUpdated(GlobalMapTowerLocationView created, GlobalMapTowerLocationContext cx)
		{
			created.UpdateName();
		}
	}
}
