/*
 * Holds the map rulers and go-home button, and keeps itself registered in the shared
 * MainSceneView.Modules while it exists so MainSceneView's static accessors can reach them;
 * destruction clears the slot.
 */
using Assets.Views.Controls.MainScene.Map;
using Assets.Views.Controls.MainScene.Map.Controls;
using Assets.Views.Controls.MainScene.Map.Rulers;
using Assets.Views.Controls.MainScene.Navigation;
using Assets.Views.Base.Controls.MainScene.Map.Controls;

namespace Assets.Views.Controls.MainScene.Navigation
{
	public class GlobalMapNavigationView : GlobalMapBaseView
	{
		public GlobalMapRulerController RulersVertical;
		public GlobalMapRulerController RulersHorizontal;

		public GlobalMapGoHomeButton GoHomeButton;

		protected override void OnAwake()
		{
			MainSceneView.Modules.MapNavigation = this;
		}

		protected override void OnDestroyed()
		{
			MainSceneView.Modules.MapNavigation = null;
		}
	}
}
