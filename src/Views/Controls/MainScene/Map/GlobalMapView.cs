/*
 * Keeps the global map's view model context and its two scroll views (the regular map and the
 * towers map) in sync, and binds the sector, raid, mine, tower, tower area and unit item
 * controllers to the matching context collections. Scroll controller events write the current
 * position and rect into the context. Changes to the context position or map mode move the scroll
 * view of the active mode back. _ignorePosChanges breaks that loop while the view itself is the
 * source. The view also decides whether the go-home button shows, ORs every activity flag into
 * GlobalMapBusy and refreshes the rulers after position changes.
 */
using System;
using System.Collections;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Common;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Navigation;
using Assets.Views.Controls.MainScene.Map.Mines;
using Assets.Views.Controls.MainScene.Map.Raids;
using Assets.Views.Controls.MainScene.Map.Sectors;
using Assets.Views.Controls.MainScene.Map.Towers;
using Assets.Views.Controls.MainScene.Map.Units;
using Assets.Model;
using UnityEngine;
using Assets.Views.Controls.MainScene.Map.Rulers;
using Assets.Views.Controls.MainScene.Navigation;
using Assets.Model.Common;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Units;
using Assets.Views.Controls.Wizard;
using Assets.Views.Popups;

namespace Assets.Views.Controls.MainScene.Map
{
    [RequireComponent(typeof(UIPanel))]
    public class GlobalMapView : GlobalMapBaseView, IGentlyDisabler
    {
        #region internal

        /// <summary>
        /// Each item controller is bound to its matching context collection in Bind, and its
        /// ActivationRunning flag feeds GlobalMapBusy.
        /// </summary>
        public GlobalMapSectorsController Sectors;
        public GlobalMapRaidLocationsController Raids;
        public GlobalMapLocationsController Locations; // Mines
        public GlobalMapTowerLocationsController TowerLocations;
        public GlobalMapTowerLocationsAreaController TowerLocationsArea;
        public GlobalMapUnitsController Units;

        /// <summary>
        /// Controller drives the regular map and ControllerTowers the towers map. Both report their
        /// changes to the context, but only the one matching IsTowersMode is moved from the
        /// context.
        /// </summary>
        public GlobalMapScrollViewController Controller;
        public GlobalMapScrollViewController ControllerTowers;

        /// <summary>
        /// Turned off together with the panel alpha in DisableGently and turned back on in
        /// EnableGently.
        /// </summary>
        public GameObject MapCameraObject;

        #endregion

        #region IGentlyDisabler

        public bool GentlyDisabled { get; private set; }

        /// <summary>
        /// True only while a scroll controller is writing its own position into the context, so
        /// CurrentPositionOnChange ignores that echo and does not stop the view's smooth move.
        /// </summary>
        private bool _ignorePosChanges;

        /// <summary>
        /// False when no context is bound, so the regular map controller is used by default.
        /// </summary>
        private bool IsTowersMode
        {
            get { return Context != null && Context.GlobalMapMode.Value == GlobalMapContext.GlobalMapStates.Towers; }
        }

        private UIPanel _mapPanel;
        private UIPanel MapPanel { get { return _mapPanel ?? (_mapPanel = GetComponent<UIPanel>()); } }

        public GlobalMapContext.GlobalMapStates GlobalMapState
        {
            get { return (GlobalMapContext.GlobalMapStates)Context.GlobalMapMode; }
        }

        #endregion

        #region MonoBehaviour
      
        protected override void OnAwake()
        {
            // Registers the view so that other views, such as the rulers in OnEnable, can reach
            // Controller through MainSceneView.Modules.Map; OnDestroyed clears the registration.
            MainSceneView.Modules.Map = this;

            // These are wired once here rather than in Bind, so they stay attached when the
            // context changes. The position and rect handlers return early while no Context is
            // bound.
            Controller.MapRectChanged += ControllerOnMapRectChanged;
            Controller.PositionChanged += ControllerOnPositionChanged;
            Controller.DragStarted += ScrollViewOnDragStarted;
            Controller.View.OnRelativeMove += ScrollViewOnRelativeMove;

            ControllerTowers.MapRectChanged += ControllerTowersOnMapRectChanged;
            ControllerTowers.PositionChanged += ControllerTowersOnPositionChanged;
            ControllerTowers.DragStarted += ScrollViewOnDragStarted;
            ControllerTowers.View.OnRelativeMove += ScrollViewOnRelativeMove;

            // When any of these flags changes, GlobalMapBusy is recomputed together with
            // Context.CommandExecuting.
            Sectors.ActivationRunning.OnChange += ActivityRunningPropertyChanged;
            Raids.ActivationRunning.OnChange += ActivityRunningPropertyChanged;
            Locations.ActivationRunning.OnChange += ActivityRunningPropertyChanged;
            TowerLocations.ActivationRunning.OnChange += ActivityRunningPropertyChanged;
            Units.ActivationRunning.OnChange += ActivityRunningPropertyChanged;
        }
      
        /// <summary>
        /// Shows the map again by restoring panel alpha, the camera and the context, without
        /// reactivating the GameObject. The guard makes repeated calls do nothing and ignores calls
        /// while the object is inactive.
        /// </summary>
        public void EnableGently()
        {
            if (!gameObject.activeSelf || !GentlyDisabled) return;

            GentlyDisabled = false;
            MapPanel.alpha = 1;
            MapCameraObject.SetActive(true);
            ((IContext)Context).Enable();
        }

        public void DisableGently()
        {
            if (!gameObject.activeSelf || GentlyDisabled) return;

            GentlyDisabled = true;
            MapPanel.alpha = 0;
            MapCameraObject.SetActive(false);
            ((IContext)Context).Disable();
        }

        protected override void OnDestroyed()
        {
            MainSceneView.Modules.Map = null;
        }

        protected override void Bind()
        {
            if (Context == null) return;

            if (IsTowersMode)
            {
                // set final values first to prevent overriding by Context bindings
                Context.CurrentTowersRect.Set(ControllerTowers.CurrentRect);
            }
            else
            {
                // set final values first to prevent overriding by Context bindings
                Context.CurrentRect.Set(Controller.CurrentRect);
            }
            // All three sources share one handler, so a mode switch also applies the stored
            // position of the map that has just become active.
            Context.CurrentPosition.OnChange += CurrentPositionOnChange;
            Context.CurrentTowersPosition.OnChange += CurrentPositionOnChange;
            Context.GlobalMapMode.OnChange += CurrentPositionOnChange;
            Context.CommandExecuting.OnChange += ActivityRunningPropertyChanged;
            
            Sectors.Bind(Context.Sectors);
            Raids.Bind(Context.Raids);
            Locations.Bind(Context.Locations);
            TowerLocations.Bind(Context.TowerLocations);
            TowerLocationsArea.Bind(Context.TowerLocationsArea);
            Units.Bind(Context.Units);
            
            // An initial sync, so the active scroll view jumps to the context position right after
            // binding.
            CurrentPositionOnChange();
        }

        protected override void Unbind()
        {
            if (Context == null) return;

            // The handlers are detached before Context.Clear() and before the item controllers
            // unbind.
            Context.CurrentPosition.OnChange -= CurrentPositionOnChange;
            Context.CurrentTowersPosition.OnChange -= CurrentPositionOnChange;
            Context.GlobalMapMode.OnChange -= CurrentPositionOnChange;
            Context.CommandExecuting.OnChange -= ActivityRunningPropertyChanged;
            Context.Clear();
            
            Sectors.Unbind();
            Raids.Unbind();
            Units.Unbind();
            Locations.Unbind();
            TowerLocations.Unbind();
            TowerLocationsArea.Unbind();
        }

        #endregion

        private void ControllerOnPositionChanged()
        {
            if (Context == null) return;

            // The flag is raised around Set so that the context's OnChange does not push the same
            // position back into Controller.
            _ignorePosChanges = true;
            Context.CurrentPosition.Set(Controller.CurrentPosition);
            _ignorePosChanges = false;
        }

        private void ControllerOnMapRectChanged()
        {
            if (Context == null) return;

            Context.CurrentRect.Set(Controller.CurrentRect);
        }

        private void ControllerTowersOnPositionChanged()
        {
            if (Context == null) return;

            _ignorePosChanges = true;
            Context.CurrentTowersPosition.Set(ControllerTowers.CurrentPosition);
            _ignorePosChanges = false;
            // Only the towers path refreshes the go-home button here. The regular map refreshes it
            // through OnRelativeMove and CurrentPositionOnChange.
            UpdateGoHomeButton();
        }

        private void ControllerTowersOnMapRectChanged()
        {
            if (Context == null) return;

            Context.CurrentTowersRect.Set(ControllerTowers.CurrentRect);
        }

        private void ScrollViewOnRelativeMove(Vector3 offset)
        {
            UpdateGoHomeButton();
        }

        /// <summary>
        /// Waits one frame before refreshing, and skips the refresh if the context was unbound in
        /// the meantime.
        /// </summary>
        private IEnumerator UpdateGoHomeButtonOnNextFrame()
        {
            yield return null;
            if (Context == null) yield break;

            UpdateGoHomeButton();
        }

        /// <summary>
        /// Shows the static go-home button only when the view center lies outside a square around
        /// the user's position and that position is also off screen; otherwise the button is
        /// hidden. The button is also hidden while any wizard is active.
        /// </summary>
        private void UpdateGoHomeButton()
        {
            if (MainSceneView.GoHomeButton == null) return;

            if (Assets.ViewModel.AppViewModel.MainScene.Context.Wizard.HasAnActiveWizard)
            {
                MainSceneView.GoHomeButton.Hide();
                return;
            }

            var position = Context.UserPosition.Value;
            // The conversion factor is 10 in towers mode and 300 otherwise, matching the scale
            // each map's scroll view uses here.
            var locationMenuPosition = GlobalMapScrollViewController.MapPosToScrollViewPosition(position, IsTowersMode ? 10 : 300);
            // The side of the square is 300 scaled by the active map's zoom. With scale 0.5 it is
            // 150, so the area reaches 75 units either way from the location.
            var btnRect = 300f * (IsTowersMode ? ControllerTowers.CurrentScale : Controller.CurrentScale); 
            var buttonArea = new Rect(locationMenuPosition.x - btnRect / 2f, locationMenuPosition.y - btnRect / 2f, btnRect, btnRect);

            // The negated local position of the scroll view is the map point that sits at the view
            // center.
            var centerPos = -1f * (IsTowersMode ? ControllerTowers.View : Controller.View).transform.localPosition; 
            var buttonHidden = !buttonArea.Contains(centerPos);
            var locationOnScreen = Controller.VisibleRect.Contains(position);
            if (IsTowersMode)
            {
                // In towers mode the location counts as on screen when it is within 50 of the
                // tower view's current position or inside its visible rect; the regular map's
                // visible rect is ignored.
                if (UnitWrapperReadOnly.GetDistance(position, ControllerTowers.CurrentPosition) < 50 ||
                    ControllerTowers.VisibleRect.Contains(position))
                    locationOnScreen = true;
                else
                    locationOnScreen = false;
            }

            if (buttonHidden && !locationOnScreen)
            {
                MainSceneView.GoHomeButton.UpdateStaticButton(locationMenuPosition,
                    (IsTowersMode ? ControllerTowers.View : Controller.View).transform.localPosition, CalculateDistance(position));
                return;
            }
            MainSceneView.GoHomeButton.Hide();
        }

        private void CurrentPositionOnChange()
        {
            // Set only while the scroll controller's own update is in progress.
            if (_ignorePosChanges) return;

            // Both views stop any running smooth move, so an animation on the inactive map cannot
            // keep running after a mode switch.
            Controller.View.StopSmoothMove();
            ControllerTowers.View.StopSmoothMove();

            if (IsTowersMode)
            {
                ControllerTowers.CurrentPosition = Context.CurrentTowersPosition.Value;
            }
            else
            {
                Controller.CurrentPosition = Context.CurrentPosition.Value;
              
            }
            // wait for next frame for correct zoom value
            StartCoroutine(UpdateGoHomeButtonOnNextFrame());
            UpdateRulers();
        }

        /// <summary>
        /// While the app is active and a context is bound, any drag on either map disables the
        /// wizard.
        /// </summary>
        private void ScrollViewOnDragStarted()
        {
            if (!AppModel.IsActive) return;

            if (Context != null) Assets.ViewModel.AppViewModel.MainScene.Context.Wizard.Utils.DisableByGlobalMapDrag();
     
        }

        /// <summary>
        /// Each ruler that exists gets the new zoom as its scale first, then redraws for the
        /// current map state.
        /// </summary>
        protected void OnCameraZoomed(CameraZoom zoom)
        {
            if (MainSceneView.RulersHorizontal != null)
            {
                MainSceneView.RulersHorizontal.UpdateScale(zoom.Zoom);
                MainSceneView.RulersHorizontal.UpdateRuler(GlobalMapState);
            }

            if (MainSceneView.RulersVertical != null)
            {
                MainSceneView.RulersVertical.UpdateScale(zoom.Zoom);
                MainSceneView.RulersVertical.UpdateRuler(GlobalMapState);
            }
        }

        /// <summary>
        /// Formats the distance between the user position and the active map's center. From 1000
        /// up, the value is truncated, divided by 1000 and rounded to one decimal with the
        /// 1000kilometers key: 1234.5 gives 1.234, shown as 1.2. From 100 up it is floored, so
        /// 250.7 gives 250. Below 100 it is truncated to one decimal, so 42.37 gives 423 / 10 =
        /// 42.3.
        /// </summary>
        private string CalculateDistance(MapPosStruct pos)
        {
            var viewPos = IsTowersMode ? ControllerTowers.CurrentPosition : Controller.CurrentPosition;
            var length = UnitWrapperReadOnly.GetDistance(pos, viewPos);
            if (length >= 100)
            {
                if (length >= 1000)
                {
                    length = (long)length / 1000f;
                    return Localizer.Instance.Localize("forms-globalMap-goHomeButton-1000kilometers", Math.Round(length, 1));
                }
                length = Math.Floor(length);

            }
            else
            {
                length = (long)(length * 10) / 10d;
            }
            return Localizer.Instance.Localize("forms-globalMap-goHomeButton-kilometers", length);
        }

        /// <summary>
        /// The map is busy while any command or item activation runs; the handler is called by six
        /// separate sources.
        /// </summary>
        private void ActivityRunningPropertyChanged()
        {
            bool isRunning = Context.CommandExecuting || Sectors.ActivationRunning.Value || Raids.ActivationRunning.Value
                || Locations.ActivationRunning.Value || TowerLocations.ActivationRunning.Value || Units.ActivationRunning.Value;
            (Context.GlobalMapBusy).Set(isRunning);
        }

        #region Rulers

        /// <summary>
        /// Points both rulers at the regular map controller.
        /// </summary>
        private void InitRulers()
        {
            if (MainSceneView.RulersHorizontal != null) MainSceneView.RulersHorizontal.SetController(Controller);
            if (MainSceneView.RulersVertical != null) MainSceneView.RulersVertical.SetController(Controller);
        }

        /// <summary>
        /// Redraws each ruler for the current map state, which also restarts its fade-out timer.
        /// </summary>
        private void UpdateRulers()
        {
            if (MainSceneView.RulersHorizontal != null) MainSceneView.RulersHorizontal.UpdateRuler(GlobalMapState);
            if (MainSceneView.RulersVertical != null) MainSceneView.RulersVertical.UpdateRuler(GlobalMapState);
        }

        #endregion
    }
}
