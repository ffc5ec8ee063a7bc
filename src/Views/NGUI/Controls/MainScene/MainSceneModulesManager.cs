/*
 * Plain holder for main-scene module references, shared through the static MainSceneView.Modules
 * instance.
 */
using Assets.Views.NGUI.Controls.MainScene.Map;

namespace Assets.Views.NGUI.Controls.MainScene
{
    public class MainSceneModulesManager
    {
        public GlobalMapNavigationView MapNavigation;
        public GlobalMapView Map;
        public ISectorManager Sector;
        public ActionPanelNotificationView ActionPanelNotifications;
    }
}
