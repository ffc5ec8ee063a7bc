/*
 * Puts itself in MainSceneView.Modules as the map navigation module on awake and clears that slot
 * when destroyed. While it exists, other code can reach its vertical and horizontal rulers and its
 * go-home button through that slot.
 */
using Assets.Views.Base.Controls.MainScene.Map;
using Assets.Views.Base.Controls.MainScene.Map.Controls;
using Assets.Views.Base.Controls.MainScene.Map.Rulers;
using UnityEngine;
using Assets.Views.Controls.MainScene.Navigation;

namespace Assets.Views.Base.Controls.MainScene.Navigation
{
    public class GlobalMapNavigationView : GlobalMapBaseView
    {
        #region Public Propeties

        public GlobalMapRulerController RulersVertical;
        public GlobalMapRulerController RulersHorizontal;
        public GlobalMapGoHomeButton GoHomeButton;

        #endregion
        #region GlobalMapNavigationView - Methods

        protected override void OnAwake()
        {
            MainSceneView.Modules.MapNavigation = this;
        }

        protected override void OnDestroyed()
        {
            MainSceneView.Modules.MapNavigation = null;
        }

        #endregion
    }
}
