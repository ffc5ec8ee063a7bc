/*
 * Connects the global map context to two scroll view controllers, one for the regular map and one
 * for tower mode, and to the item controllers that draw sectors, raids, mine locations, towers,
 * alliance city places, cities and units. Positions and rects flow both ways: controller events
 * write into the context, and context position changes move the active controller back. The
 * context's GlobalMapMode chooses the active controller, and that choice is copied into
 * GlobalMapUtils.Instance.CurrentController for the utils' virtual conversions. The view also
 * keeps the go-home button, the rulers and the map busy flag up to date.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Controls.MainScene;
using Assets.Views.Base.Controls.MainScene.Navigation;
using Assets.Views.NGUI.Controls.MainScene.AllianceCity;
using Assets.Views.NGUI.Controls.MainScene.Map.Controls;
using Assets.Views.NGUI.Controls.MainScene.Map.Mines;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Map;

using UnityEngine;
using Assets.Views.Base.Controls.MainScene.Map;
using Assets.Views.Base.Controls.MainScene.Map.Raids;
using Assets.Views.Base.Controls.MainScene.Map.Sectors;
using Assets.Views.Base.Controls.MainScene.Map.Towers;
using Assets.Views.Base.Controls.MainScene.Map.Units;
using Assets.Views.Controls;
using Assets.Views.Controls.MainScene.Map;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Views.Controls.MainScene.Navigation;

namespace Assets.Views.NGUI.Controls.MainScene.Map
{


  [RequireComponent(typeof(UIPanel))]
  public class GlobalMapView : GlobalMapBaseView, IGentlyDisabler, ICameraZoomListener
  {
    public GlobalMapSectorsController Sectors;

    public GlobalMapRaidLocationsController Raids;

    public GlobalMapLocationsController Locations;

    public GlobalMapTowerLocationsController TowerLocations;

    public GlobalMapTowerLocationsAreaController TowerLocationsArea;

    public GlobalMapUnitsController Units;

    public GlobalMapAllianceCityPlacesController AllanceCityPlaces;

    public GlobalMapAllianceCitiesController AllianceCities;

    public GlobalMapScrollViewController Controller;

    public GlobalMapScrollViewController ControllerTowers;

    public GameObject MapCameraObject;

    /// <summary>
    /// While _ignorePosChanges is set, the context's position changes skip the handler, so moves
    /// that begin in a controller do not raise this.
    /// </summary>
    public event Action CurrentPositionChanged;

    /// <summary>
    /// Set only for the duration of a controller-to-context write, so that CurrentPositionOnChange
    /// does not push the same position back into the controller.
    /// </summary>
    private bool _ignorePosChanges;

    private UIPanel _mapPanel;

    public bool GentlyDisabled { get; private set; }

    private bool IsTowersMode
    {
      // False whenever there is no context.
      get { return Context != null && Context.GlobalMapMode.Value == GlobalMapContext.GlobalMapStates.Towers; }
    }

    private UIPanel MapPanel
    {
      get { return _mapPanel ?? (_mapPanel = GetComponent<UIPanel>()); }
    }

    /// <summary>
    /// The iterator yields the fields' current values on each enumeration. TowerLocationsArea is
    /// not in it, so it is bound and unbound on its own.
    /// </summary>
    private IEnumerable<IGlobalMapItemsController> Controllers
    {
      get
      {
        yield return Sectors;
        yield return Raids;
        yield return Locations;
        yield return TowerLocations;
        yield return AllanceCityPlaces;
        yield return AllianceCities;
        yield return Units;
      }
    }

    public GlobalMapContext.GlobalMapStates GlobalMapState { get { return Context.GlobalMapMode; } }

    /// <summary>
    /// Both controllers' virtual shifts force every item to refresh, and each item controller's
    /// activation flag feeds the busy state.
    /// </summary>
    protected override void OnAwake()
    {
      MainSceneView.Modules.Map = this;
      Controller.MapRectChanged += ControllerOnMapRectChanged;
      Controller.PositionChanged += ControllerOnPositionChanged;

      ControllerTowers.MapRectChanged += ControllerTowersOnMapRectChanged;
      ControllerTowers.PositionChanged += ControllerTowersOnPositionChanged;
      foreach (var c in Controllers)
      {
        c.IsActivationRunning.OnChange += ActivityRunningPropertyChanged;
      }
      Controller.VirtualPositionChanged += VirtualPositionChanged;
      ControllerTowers.VirtualPositionChanged += VirtualPositionChanged;
    }

    /// <summary>
    /// The virtual conversions subtract the controller's block origin, so when that origin moves,
    /// every item must recompute its position.
    /// </summary>
    public void VirtualPositionChanged()
    {
      foreach (var controller in Controllers)
      {
        controller.ForceUpdate();
      }
    }

    public void EnableGently()
    {
      // Does nothing when the GameObject is inactive or the map is not gently disabled. The map is
      // hidden through panel alpha and the camera, and the GameObject stays active.
      if (!gameObject.activeSelf || !GentlyDisabled)
      {
        return;
      }

      GentlyDisabled = false;
      MapPanel.alpha = 1f;
      MapCameraObject.SetActive(true);
      Context.Enable();
    }

    public void DisableGently()
    {
      if (!gameObject.activeSelf || GentlyDisabled)
      {
        return;
      }

      GentlyDisabled = true;
      MapPanel.alpha = 0f;
      MapCameraObject.SetActive(false);
      Context.Disable();
    }

    protected override void OnDestroyed()
    {
      MainSceneView.Modules.Map = null;
    }

    /// <summary>
    /// The rect is pushed and CurrentController is set before the item controllers bind, because
    /// item views such as OverallMapView position themselves through CurrentController during Bind.
    /// </summary>
    protected override void Bind()
    {
      if (Context == null)
      {
        return;
      }

      if (IsTowersMode)
      {
        Context.CurrentTowersRect.Set(ControllerTowers.CurrentRect);
      }
      else
      {
        Context.CurrentRect.Set(Controller.CurrentRect);
      }

      UpdateCurrentController();

      // Both position properties share one handler, which reads the mode to decide which
      // controller to move.
      Context.CurrentPosition.OnChange += CurrentPositionOnChange;
      Context.CurrentTowersPosition.OnChange += CurrentPositionOnChange;
      Context.GlobalMapMode.OnChange += OnModeChanged;
      Context.CommandExecuting.OnChange += ActivityRunningPropertyChanged;
      Sectors.Bind(Context.Sectors);

      AllanceCityPlaces.Bind(Context.AllianceCityPlaces);
      Raids.Bind(Context.Raids);
      Locations.Bind(Context.Locations);
      TowerLocations.Bind(Context.TowerLocations);
      AllianceCities.Bind(Context.AllianceCities);
      TowerLocationsArea.Bind(Context);
      Units.Bind(Context.Units);

      // Applies the current mode's context position to its controller and refreshes
      // CurrentController.
      OnModeChanged();
    }

    protected override void Unbind()
    {
      if (Context == null)
        return;
      
      // Handlers come off before Context.Clear, so changes made while clearing do not reach this
      // view.
      Context.CurrentPosition.OnChange -= CurrentPositionOnChange;
      Context.CurrentTowersPosition.OnChange -= CurrentPositionOnChange;
      Context.GlobalMapMode.OnChange -= OnModeChanged;
      Context.CommandExecuting.OnChange -= ActivityRunningPropertyChanged;

      Context.Clear();
      
      foreach (var c in Controllers)
      {
        c.Unbind();
      }
      
      TowerLocationsArea.Unbind(Context);
    }

    private void ControllerOnPositionChanged()
    {
      if (Context == null)
      {
        return;
      }

      _ignorePosChanges = true;
      Context.CurrentPosition.Set(Controller.CurrentPosition);
      _ignorePosChanges = false;
    }

    private void ControllerOnMapRectChanged()
    {
      if (Context == null)
        return;

      Context.CurrentRect.Set(Controller.CurrentRect);
    }

    /// <summary>
    /// Update only watches the regular controller's drag, so the towers path refreshes the button
    /// on each position change.
    /// </summary>
    private void ControllerTowersOnPositionChanged()
    {
      if (Context == null)
        return;
      
      _ignorePosChanges = true;
      Context.CurrentTowersPosition.Set(ControllerTowers.CurrentPosition);
      _ignorePosChanges = false;

      UpdateGoHomeButton();
    }

    private void ControllerTowersOnMapRectChanged()
    {
      if (Context == null)
      {
        return;
      }

      Context.CurrentTowersRect.Set(ControllerTowers.CurrentRect);
    }

    protected void OnModeChanged()
    {
      CurrentPositionOnChange();
      UpdateCurrentController();
    }

    protected void UpdateCurrentController()
    {
      GlobalMapUtils.Instance.CurrentController = IsTowersMode ? ControllerTowers : Controller;
    }

    protected void Update()
    {
      // While the regular map is being dragged, the button is recomputed every frame.
      if (Controller.isViewDragMove)
      {
        UpdateGoHomeButton();
      }
    } 

    /// <summary>
    /// Waits one frame after a position change, then forces the active controller to refresh its
    /// visible rect before the button check reads it. The context may be gone by then.
    /// </summary>
    private IEnumerator UpdateGoHomeButtonOnNextFrame()
    {
      yield return null;
      if (Context == null)
      {
        yield break;
      }

      var controller = IsTowersMode ? ControllerTowers : Controller;
      controller.RefreshVisibleRectForced();

      UpdateGoHomeButton();
    }

    private void UpdateGoHomeButton()
    {
      if (MainSceneView.Modules.MapNavigation.GoHomeButton == null)
      {
        return;
      }

      var controller = IsTowersMode ? ControllerTowers : Controller;
      var pos = Context.UserPosition.Value;
      var virtualPos = controller.MapPosToRealPosVirtual(pos);
      var rect = controller.GetViewRect();

      var viewPos = controller.GetViewPosition();
      viewPos.y = -viewPos.y;

      // The button shows only when the view position lies outside the controller's view rect and
      // the user's cell lies outside the visible map rect.
      var notInRect = !rect.Contains(viewPos);
      var inBigZone = controller.VisibleRect.Contains(pos);
      if (IsTowersMode)
      {
        // In tower mode, being less than 50 from the towers controller's current position also
        // counts as nearby.
        inBigZone = MapHelper.GetDistance(pos,  ControllerTowers.CurrentPosition) < 50 || ControllerTowers.VisibleRect.Contains(pos);
      }
      if (notInRect && !inBigZone)
      {
        // The y that was negated for the rect test is restored only when the axis is not inverted.
        if (!GlobalMapUtils.Instance.InvertMapAxisY)
        {
          viewPos.y = -viewPos.y;
        }

        MainSceneView.Modules.MapNavigation.GoHomeButton
          .UpdateStaticButton(virtualPos, viewPos, CalculateDistance(pos));
      }
      else
      {
        MainSceneView.Modules.MapNavigation.GoHomeButton.Hide();
      }
    }

    private void CurrentPositionOnChange()
    {
      if (_ignorePosChanges)
      {
        return;
      }

      // The regular controller's smooth move is stopped even in tower mode.
      Controller.View.StopSmoothMove();
      if (IsTowersMode)
      {
        ControllerTowers.CurrentPosition = Context.CurrentTowersPosition;
      }
      else
      {
        Controller.CurrentPosition = Context.CurrentPosition;
      }

      // The button update is deferred a frame, while the rulers update at once.
      StartCoroutine(UpdateGoHomeButtonOnNextFrame());
      UpdateRulers();

      if (CurrentPositionChanged != null)
        CurrentPositionChanged();
    }

    public void OnCameraZoomed(CameraZoom zoom)
    {
      if (MainSceneView.Modules.MapNavigation.RulersHorizontal != null)
      {
        MainSceneView.Modules.MapNavigation.RulersHorizontal.UpdateScale(zoom.Zoom);
        // Each ruler takes the new zoom scale before it is redrawn.
        MainSceneView.Modules.MapNavigation.RulersHorizontal.UpdateRuler(GlobalMapState);//Для обновления размеров
      }

      if (MainSceneView.Modules.MapNavigation.RulersVertical != null)
      {
        MainSceneView.Modules.MapNavigation.RulersVertical.UpdateScale(zoom.Zoom);
        MainSceneView.Modules.MapNavigation.RulersVertical.UpdateRuler(GlobalMapState);//Для обновления размеров
      }
    }

    private string CalculateDistance(MapPosStruct pos)
    {
      // Measures from the user's position to the active controller's current position.
      var mapPos = IsTowersMode ? ControllerTowers.CurrentPosition : Controller.CurrentPosition;
      return MapHelper.GetDistanceString(pos, mapPos);
    }

    private void ActivityRunningPropertyChanged()
    {
      // Busy while a command runs or any item controller is still activating. It is recomputed on
      // each flag change.
      Context.GlobalMapBusy.Set(Context.CommandExecuting || Controllers.Any(c => c.IsActivationRunning));
    }

    /// <summary>
    /// Обновление линейки, в случае смены режима звезд
    /// </summary>
    private void UpdateRulers()
    {
      if (MainSceneView.Modules.MapNavigation.RulersHorizontal != null)
      {
        MainSceneView.Modules.MapNavigation.RulersHorizontal.UpdateRuler(GlobalMapState);
      }

      if (MainSceneView.Modules.MapNavigation.RulersVertical != null)
      {
        MainSceneView.Modules.MapNavigation.RulersVertical.UpdateRuler(GlobalMapState);
      }
    }
  }
}
