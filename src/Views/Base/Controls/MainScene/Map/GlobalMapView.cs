/*
 * Connects the global map view model to two scroll view controllers and to child controllers for
 * sectors, raids, locations, tower locations, tower areas and units. Controller serves the normal
 * map and ControllerTowers the towers map. Position and rect changes flow from the scroll views
 * into the context. Context position and mode changes flow back into whichever controller is
 * active, and _ignorePosChanges stops the view's own writes from bouncing back. Each position
 * change also refreshes the rulers, the raid wizard hint and the go-home button. The context's
 * GlobalMapBusy flag is kept as the OR of the command flag and every child's activation flag.
 */
using System;
using System.Collections;
using Assets.Model.Base;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay.Units;
using Assets.Views.Base.Controls.MainScene.Map.Mines;
using Assets.Views.Base.Controls.MainScene.Map.Raids;
using Assets.Views.Base.Controls.MainScene.Map.Sectors;
using Assets.Views.Base.Controls.MainScene.Map.Towers;
using Assets.Views.Base.Controls.MainScene.Map.Units;
using Assets.Views.Base.Controls.MainScene.Navigation;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Controls.Wizard;
using UnityEngine;
using Assets.Views.Controls;
using Assets.Views.Controls.MainScene.Map;

namespace Assets.Views.Base.Controls.MainScene.Map {
    /// <summary>
    /// MapPanel fetches this UIPanel with GetComponent, and the gentle enable and disable change
    /// its alpha, so the component must exist.
    /// </summary>
    [RequireComponent(typeof (UIPanel))]
    public class GlobalMapView : GlobalMapBaseView, ICameraZoomListener, IGentlyDisabler {
        public GlobalMapSectorsController Sectors;
        public GlobalMapRaidLocationsController Raids;
        public GlobalMapLocationsController Locations;
        public GlobalMapTowerLocationsController TowerLocations;
        public GlobalMapTowerLocationsAreaController TowerLocationsArea;
        public GlobalMapUnitsController Units;
        /// <summary>
        /// Scroll view used when the map is not in towers mode; Update polls only this controller's
        /// drag flag, and CurrentPositionOnChange always stops this controller's camera motion,
        /// whatever the mode.
        /// </summary>
        public GlobalMapScrollViewController Controller;
        /// <summary>
        /// Scroll view used in towers mode; its position changes refresh the go-home button at once
        /// instead of waiting for Update.
        /// </summary>
        public GlobalMapScrollViewController ControllerTowers;
        /// <summary>
        /// Switched off and on by the gentle disable and enable; it must also carry the CameraZoom
        /// used to force max zoom in towers mode.
        /// </summary>
        public GameObject MapCameraObject;

        /// <summary>
        /// Raised at the end of CurrentPositionOnChange, after the controller has moved and the
        /// rulers have been updated.
        /// </summary>
        public event Action CurrentPositionChanged;

        public bool GentlyDisabled { get; private set; }
        /// <summary>
        /// Set only while a controller handler writes its own position into the context, so the
        /// context change handler skips that write instead of pushing it back into the controller.
        /// </summary>
        private bool _ignorePosChanges;

        /// <summary>
        /// False when there is no context, so callers fall back to the normal-mode Controller.
        /// </summary>
        private bool IsTowersMode {
            get { return Context != null && Context.GlobalMapMode.Value == GlobalMapContext.GlobalMapStates.Towers; }
        }

        private UIPanel _mapPanel;
        /// <summary>
        /// Cached on first use, so GetComponent runs at most once.
        /// </summary>
        private UIPanel MapPanel {
            get { return _mapPanel ?? (_mapPanel = GetComponent<UIPanel>()); }
        }

        public GlobalMapContext.GlobalMapStates GlobalMapState {
            get { return Context.GlobalMapMode; }
        }

        /// <summary>
        /// Registers this view as the scene's map module. It subscribes both scroll views and the
        /// activation flags of five child controllers; TowerLocationsArea is not subscribed, so it
        /// never affects the busy flag.
        /// </summary>
        protected override void OnAwake() {
            MainSceneView.Modules.Map = this;
            Controller.MapRectChanged += ControllerOnMapRectChanged;
            Controller.PositionChanged += ControllerOnPositionChanged;
            Controller.DragStarted += ScrollViewOnDragStarted;

            ControllerTowers.MapRectChanged += ControllerTowersOnMapRectChanged;
            ControllerTowers.PositionChanged += ControllerTowersOnPositionChanged;
            ControllerTowers.DragStarted += ScrollViewOnDragStarted;

            Sectors.ActivationRunning.OnChange += ActivityRunningPropertyChanged;
            Raids.ActivationRunning.OnChange += ActivityRunningPropertyChanged;
            Locations.ActivationRunning.OnChange += ActivityRunningPropertyChanged;
            TowerLocations.ActivationRunning.OnChange += ActivityRunningPropertyChanged;
            Units.ActivationRunning.OnChange += ActivityRunningPropertyChanged;
        }

        /// <summary>
        /// Keeps the GameObject active and only hides it: alpha goes back to 1, the map camera
        /// turns on and the context is re-enabled. Nothing happens if the object is inactive or was
        /// not gently disabled.
        /// </summary>
        public void EnableGently() {
            if (!gameObject.activeSelf || GentlyDisabled == false) return;
            GentlyDisabled = false;
            MapPanel.alpha = 1.0f;
            MapCameraObject.SetActive(true);
            Context.Enable();
        }

        /// <summary>
        /// Counterpart of EnableGently; alpha 0 and an inactive camera hide the map without
        /// deactivating the GameObject.
        /// </summary>
        public void DisableGently() {
            if (!gameObject.activeSelf || GentlyDisabled == true) return;
            GentlyDisabled = true;
            MapPanel.alpha = 0.0f;
            MapCameraObject.SetActive(false);
            Context.Disable();
        }

        protected override void OnDestroyed() {
            MainSceneView.Modules.Map = null;
        }

        /// <summary>
        /// Seeds only the rect of the current mode's controller. Three sources feed the same
        /// handler, so a mode switch re-applies the stored position of the new mode. The final call
        /// pushes the context position into the controller immediately, instead of waiting for the
        /// first change.
        /// </summary>
        protected override void Bind() {
            if (Context == null) return;

            if (IsTowersMode) {
                Context.CurrentTowersRect.Set(ControllerTowers.CurrentRect);
            } else {
                Context.CurrentRect.Set(Controller.CurrentRect);
            }
            Context.CurrentPosition.OnChange += CurrentPositionOnChange;
            Context.CurrentTowersPosition.OnChange += CurrentPositionOnChange;
            Context.GlobalMapMode.OnChange += CurrentPositionOnChange;

            Context.CommandExecuting.OnChange += ActivityRunningPropertyChanged;

            Sectors.Bind(Context.Sectors);
            Raids.Bind(Context.Raids);
            Locations.Bind(Context.Locations);
            TowerLocations.Bind(Context.TowerLocations);
            TowerLocationsArea.Bind(Context);
            Units.Bind(Context.Units);
            CurrentPositionOnChange();
        }

        /// <summary>
        /// Removes the same three position handlers and the busy handler that Bind added. It clears
        /// the context before the children unbind, and TowerLocationsArea is given the context
        /// explicitly.
        /// </summary>
        protected override void Unbind() {
            if (Context == null) return;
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
            TowerLocationsArea.Unbind(Context);
        }

        /// <summary>
        /// Scroll-view-driven position update for the normal map; the flag around the write keeps
        /// CurrentPositionOnChange from moving the controller back.
        /// </summary>
        private void ControllerOnPositionChanged() {
            if (Context == null) return;
            _ignorePosChanges = true;
            Context.CurrentPosition.Set(Controller.CurrentPosition);
            _ignorePosChanges = false;
        }

        private void ControllerOnMapRectChanged() {
            if (Context == null) return;
            Context.CurrentRect.Set(Controller.CurrentRect);
        }

        /// <summary>
        /// Same as ControllerOnPositionChanged but for towers mode, and it also refreshes the
        /// go-home button at once.
        /// </summary>
        private void ControllerTowersOnPositionChanged() {
            if (Context == null) return;
            _ignorePosChanges = true;
            Context.CurrentTowersPosition.Set(ControllerTowers.CurrentPosition);
            _ignorePosChanges = false;
            UpdateGoHomeButton();
        }

        private void ControllerTowersOnMapRectChanged() {
            if (Context == null) return;
            Context.CurrentTowersRect.Set(ControllerTowers.CurrentRect);
        }

        /// <summary>
        /// In normal mode the go-home button is only refreshed every frame while Controller is
        /// being dragged.
        /// </summary>
        private void Update() {
            if (Controller.isViewDragMove) {
                UpdateGoHomeButton();
            }
        }

        /// <summary>
        /// Waits one frame so the button reads the controller after the new position has been
        /// applied, and gives up if the context has been cleared meanwhile.
        /// </summary>
        private IEnumerator UpdateGoHomeButtonOnNextFrame() {
            yield return null;
            if (Context == null) yield break;
            UpdateGoHomeButton();
        }

        /// <summary>
        /// Builds a square one map cell wide, scaled by zoom, around the user's home position on
        /// screen. For example, if the cell size times scale is 40 and home is at (100,200), the
        /// square spans 80–120 by 180–220, and a view point of (110,190) falls inside it, which
        /// hides the button.
        /// </summary>
        private void UpdateGoHomeButton() {
            if (MainSceneView.GoHomeButton == null) return;
            var controller = IsTowersMode ? ControllerTowers : Controller;
            var post = Context.UserPosition.Value;
            var screenPos = controller.MapPosToRealPosition(post);
            var tileSize = GlobalMapUtils.CellSize*controller.CurrentScale;
            var homeRect = new Rect(screenPos.x - tileSize/2f, screenPos.y - tileSize/2f, tileSize, tileSize);
            var viewPoint = controller.GetViewPosition();

            var userOffScreenView = !homeRect.Contains(viewPoint);
            // In normal mode, visible means the home map position lies inside the controller's
            // visible rect.
            var userOnScreenPast = controller.VisibleRect.Contains(post);

            // In towers mode, the home also counts as visible when it is less than 50 units (as
            // GetDistance measures) from the current towers position.
            if (IsTowersMode) {
                var distance = UnitWrapperReadOnly.GetDistance(post, ControllerTowers.CurrentPosition);
                if (distance < 50 || ControllerTowers.VisibleRect.Contains(post)) {
                    userOnScreenPast = true;
                } else {
                    userOnScreenPast = false;
                }
            }

            // The button is shown only when the view centre is off the home cell and the home is
            // not otherwise visible; it gets the screen positions and a localized distance label.
            if (userOffScreenView && !userOnScreenPast) {
                MainSceneView.GoHomeButton.UpdateStaticButton(screenPos, controller.GetViewPosition(),
                        CalculateDistance(post));
            } else {
                MainSceneView.GoHomeButton.Hide();

            }
        }

        /// <summary>
        /// Applies a context position to the controller of the current mode. The go-home update is
        /// deferred a frame, while rulers and raid wizard hints are refreshed now.
        /// </summary>
        private void CurrentPositionOnChange() {
            if (_ignorePosChanges) return;
            Controller.View.StopMoveCamera();
            if (IsTowersMode) {
                ControllerTowers.CurrentPosition = Context.CurrentTowersPosition.Value;
            } else {
                Controller.CurrentPosition = Context.CurrentPosition.Value;
            }
            StartCoroutine(UpdateGoHomeButtonOnNextFrame());
            UpdateRulers();
            Raids.NotifyMapUpdated();
            // Towers mode can ask for the camera to jump to its maximum zoom; nothing happens if
            // the camera object has no CameraZoom.
            if (IsTowersMode && Context.NeedMaxCameraZoom) {
                var cameraZoom = MapCameraObject.GetComponent<CameraZoom>();
                if (cameraZoom != null) {
                    cameraZoom.PerformZoomChange(cameraZoom.MaxZoom);
                }
            }
            if (CurrentPositionChanged != null) {
                CurrentPositionChanged();
            }
        }

        /// <summary>
        /// Any drag on either scroll view, while the app is active and a context is bound, turns
        /// off wizard hints.
        /// </summary>
        private void ScrollViewOnDragStarted() {
            if (!AppModel.IsActive) return;
            if (Context != null) {
                WizardManager.DisableByGlobalMapDrag();
            }
        }

        /// <summary>
        /// Passes the new zoom to each ruler that exists, then redraws it for the current map mode.
        /// </summary>
        public void OnCameraZoomed(CameraZoom zoom) {
            if (MainSceneView.RulersHorizontal != null) {
                MainSceneView.RulersHorizontal.UpdateScale(zoom.Zoom);
                MainSceneView.RulersHorizontal.UpdateRuler(GlobalMapState);
            }
            if (MainSceneView.RulersVertical != null) {
                MainSceneView.RulersVertical.UpdateScale(zoom.Zoom);
                MainSceneView.RulersVertical.UpdateRuler(GlobalMapState);
            }
        }

        /// <summary>
        /// Distance from the active controller's current position to pos, formatted by range. For
        /// example, 42.37 becomes (long)423.7/10 = 42.3; 512.8 is floored to 512; 2345.6 becomes
        /// 2345/1000 = 2.345 and rounds to 2.3 under the thousands key.
        /// </summary>
        private string CalculateDistance(MapPosStruct pos) {
            var civPos = IsTowersMode ? ControllerTowers.CurrentPosition : Controller.CurrentPosition;
            double distance = UnitWrapperReadOnly.GetDistance(pos, civPos);
            if (distance >= 100) {
                if (distance >= 1000) {
                    distance = (long) distance/1000f;
                    return Localizer.Instance.Localize("forms-globalMap-goHomeButton-1000kilometers",
                            new object[] {Math.Round(distance, 1)});
                } else {
                    distance = Math.Floor(distance);
                }
            } else {
                distance = (long) (distance*10)/10d;
            }
            return Localizer.Instance.Localize("forms-globalMap-goHomeButton-kilometers", new object[] {distance});
        }


        /// <summary>
        /// OR of the context's command flag and the five subscribed children's activation flags,
        /// written to GlobalMapBusy; any single change recomputes the whole value.
        /// </summary>
        private void ActivityRunningPropertyChanged() {
            var running = Context.CommandExecuting
                          || Sectors.ActivationRunning.Value
                          || Raids.ActivationRunning.Value
                          || Locations.ActivationRunning.Value
                          || TowerLocations.ActivationRunning.Value
                          || Units.ActivationRunning.Value;
            Context.GlobalMapBusy.Set(running);
        }

        /// <summary>
        /// Both rulers get the normal-mode Controller, never ControllerTowers.
        /// </summary>
        private void InitRulers() {
            if (MainSceneView.RulersHorizontal != null) MainSceneView.RulersHorizontal.SetController(Controller);
            if (MainSceneView.RulersVertical != null) MainSceneView.RulersVertical.SetController(Controller);
        }

        private void UpdateRulers() {
            if (MainSceneView.RulersHorizontal != null) MainSceneView.RulersHorizontal.UpdateRuler(GlobalMapState);
            if (MainSceneView.RulersVertical != null) MainSceneView.RulersVertical.UpdateRuler(GlobalMapState);
        }
    }
}
