/*
 * Plain holder of references to the scene's modules, reached through the static
 * MainSceneView.Modules; modules such as the map navigation and the action panel notifications
 * write themselves in on awake.
 */
using Assets.Views.Controls.MainScene.Map;
using Assets.Views.Controls.MainScene.Notification;
using Assets.Views.Controls.MainScene.Sector;
using Assets.Views.Base.Controls.MainScene.Navigation;
using Assets.Views.NGUI.Controls.MainScene.Map;
using Assets.Views.NGUI.Controls.MainScene.Sector;

namespace Assets.Views.Controls.MainScene.Navigation
{
	/// <summary>
	/// Хранит ссылки на модули игровой сцены.
	/// </summary>
	public class MainSceneModulesManager
	{
		public GlobalMapNavigationView MapNavigation;
		public GlobalMapView Map;
		public ISectorManager Sector;
		public ActionPanelNotificationView ActionPanelNotifications;
	}
}
