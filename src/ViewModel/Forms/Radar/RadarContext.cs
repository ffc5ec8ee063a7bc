/*
 * Hosts the radar form and switches between five child tab contexts through one integer property.
 * Initialize resolves the radar building into the state, binds the building-info tab and hooks
 * TabIndex. Each Refresh then pushes the requested tab into TabIndex, and the change handler
 * disables the previous child, enables the new one and writes the choice back into the state. Only
 * the active child is enabled at a time, and EnableChildren and DisableChildren act on that child
 * alone. The static ValidateOpend check runs before opening and refuses when the sector has no
 * radar building.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Forms.CommandCenter;
using Assets.ViewModel.Forms.CommandCenter.Locations;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Forms.SideMissions;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base.Forms.Radar;
using AppViewModel = Assets.ViewModel.AppViewModel;

namespace Assets.ViewModel.Forms.Radar
{
  /// <summary>
  /// Form for the radar building with tabs for building info, raid locations, side missions, mine
  /// locations and temporary mines; the building reference comes from State or from the first
  /// mine-class building in the sector.
  /// </summary>
  public class RadarContext : FormContext<RadarContext.State>
  {
    #region inner

    /// <summary>
    /// Opening parameters for the form. TabToOpen defaults to RaidLocations and is overwritten by
    /// the tab handler, so it also remembers the last tab shown.
    /// </summary>
    public class State
    {
      public Tab TabToOpen = Tab.RaidLocations;
      public bool EnableTabChangeLogic;

      public UserRef<SceneObject> ObjectRef;

      public State() {}

      public State(UserRef<SceneObject> sceneObjectRef)
      {
        this.ObjectRef = sceneObjectRef;
      }

      public State(Tab tabToOpen)
      {
        this.TabToOpen = tabToOpen;
      }
    }

    /// <summary>
    /// Values are cast to and from TabIndex, so their order (BuildingInfo 0 through DynamicMines 4)
    /// is the index contract. SideMissions is served by the StoryMap context.
    /// </summary>
    public enum Tab
    {
      BuildingInfo,
      RaidLocations,
      SideMissions,
      Locations,
      DynamicMines
    }

    #endregion

    #region properties
    /// <summary>
    /// The child that is currently enabled; it stays null until the first tab change.
    /// </summary>
    IContext _currentTab;
    /// <summary>
    /// Starts at -1, which matches no tab, so the first Refresh always differs from it and fires
    /// the change handler. For example, a default state gives TabToOpen 1.
    /// </summary>
    public readonly IntProperty TabIndex = new IntProperty(-1);

    public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext();
    
    public readonly RadarRaidLocationsContext RaidLocations = new RadarRaidLocationsContext();

    public readonly RadarLocationsContext Locations = new RadarLocationsContext();

    public readonly StoryMapContext StoryMap = new StoryMapContext();

    public readonly RadarDynamicMinesContext DynamicMines = new RadarDynamicMinesContext();

    public readonly BoolProperty SideMissionTabShow = new BoolProperty();

    public readonly BoolProperty ShowBackground = new BoolProperty();
    #endregion
    
    #region RefreshableContext

    protected override void Initialize(UserReadContext user)
    {
      CheckEmptyState();
      // Fills ObjectRef before it is handed to BuildingInfo below, and throws if the sector has no
      // radar building.
      CheckRadarObject(user);

      TabIndex.OnChange += TabIndexOnChange;
      
      TitleText.SetLocalizedValue("forms-radar-header");
      BuildingInfo.Set(CurrentState.ObjectRef, TitleText);
      Locations.Set();
      // Visibility of the side missions tab follows the story raids feature switch.
      SideMissionTabShow.Set(AppModel.Settings.Features.StoryRaidsEnabled);

      if (!AppModel.IsActive)
      {
        MarkAsDirty();
      }
    }

    protected override void Refresh(UserReadContext user)
    {
      if (AppModel.IsActive && Model.Gameplay.Static.StaticData.Current == null)
      {
        throw new InvalidOperationException("Cannot init Radar without StaticData");
      }

      CheckEmptyState();
      CheckRadarObject(user);

      // When a quest targets the radar building, the building info tab is forced regardless of
      // TabToOpen.
      if (QuestsUtils.CheckTargetBuilding(BuildingTypeId.BuildingIdIndustrialRadar))
      {
        if (TabIndex.Value != (int)Tab.BuildingInfo)
        {
          TabIndex.Set((int)Tab.BuildingInfo);
          return;
        }
        // TabIndex already holds BuildingInfo here, so the handler is called directly to rebind
        // the building and re-enable the tab.
        TabIndexOnChange();
        return;
      }

      // Otherwise the requested tab is applied only when it differs, and the OnChange hook turns
      // that into the tab switch.
      var newTab = (int)CurrentState.TabToOpen;
      if(newTab != TabIndex.Value)
        TabIndex.Set(newTab);
    }
    #endregion

    #region private
    /// <summary>
    /// Обработчик изменения таба
    /// </summary>
    private void TabIndexOnChange()
    {
      var tab = (Tab)TabIndex.Value;
      // Stored back so the next Refresh keeps this tab instead of switching back.
      CurrentState.TabToOpen = tab;
      if (_currentTab != null)
      {
        // The old child is disabled first, so two children are never enabled together.
        _currentTab.Disable();
      }
      switch (tab)
      {
        case Tab.BuildingInfo:
          BuildingInfo.Set(CurrentState.ObjectRef, TitleText);
          _currentTab = BuildingInfo;
          break;
        case Tab.RaidLocations:
          _currentTab = RaidLocations;
          break;
        case Tab.Locations:
          _currentTab = Locations;
          break;
        case Tab.SideMissions:
          _currentTab = StoryMap;
          break;
        case Tab.DynamicMines:
          _currentTab = DynamicMines;
          break;
        default:
          // Reached for any index outside the enum, such as the initial -1.
          throw new InvalidOperationException("Tab doesn't exists");
      }
      _currentTab.Enable();
    }

    protected override void EnableChildren()
    {
      // Only the active tab follows the form's enable state; the other children stay disabled.
      if (_currentTab != null)
      {
        _currentTab.Enable();
      }
    }
    protected override void DisableChildren()
    {
      if (_currentTab != null)
      {
        _currentTab.Disable();
      }
    }
    #endregion

    #region public
    private void CheckRadarObject(UserReadContext user)
    {
      // A reference already supplied by the state or by ValidateOpend is kept as is.
      if (!CurrentState.ObjectRef.IsNull)
      {
        return;
      }
      // Takes at most one radar building from the sector.
      var So = user.Sector.GetBuildings(BuildingTypeId.BuildingIdIndustrialRadar, 1).FirstOrDefault();
      if (So == null)
      {
        throw new InvalidOperationException("Radar building os not present on the sector. Cannot open radar form.");
      }
      CurrentState.ObjectRef.Set(user, So);
    }

    /// <summary>
    /// Перед открытием окна, надо проверить есть ли объект радара в секторе
    /// Если объект есть, то обновляем ObjectRef
    /// Иначе - показываем попап что radar отсутствует
    /// </summary>>
    /// <returns> проверка проведена успшно</returns>
    public static bool ValidateOpend(object state, UserReadContext user)
    {
      // A state that already names a building is accepted without looking at the sector.
      if (state != null && !((State)state).ObjectRef.IsNull)
      {
        return true;
      }
      var so = user.Sector.GetBuildings(BuildingTypeId.BuildingIdIndustrialRadar, 1).FirstOrDefault();
      if (so == null)
      {
          AppViewModel.Dialogs.OpenMessageBox(Localization.Get("forms-radar-openRadarMissingError"), DialogResult.Ok);
          return false;
      }
      // With a null state the building is found but not stored; Initialize then resolves it again
      // through CheckRadarObject.
      var castedstate = state as State;
      if (castedstate != null)
      {
        castedstate.ObjectRef.Set(user, so);
      }
      return true;
    }
    #endregion
  }
}
