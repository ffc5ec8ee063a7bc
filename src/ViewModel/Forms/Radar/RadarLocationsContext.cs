/*
 * Lists mine locations for the radar's Locations tab from the stored location notes. The list is
 * filtered by the resource-type and occupation drop-downs, the player's level and the mine's
 * lifetime. On enable it requests locations from the server unless the user has no map position,
 * and Refresh does nothing until that data flag is set. Drop-down selection handlers are
 * subscribed only after data arrives, next to the locations-changed event. Each passing note
 * becomes a LocationItemContext, built from the cached Location instead when the user's units
 * occupy it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.DropDown;
using Assets.ViewModel.Forms.CommandCenter.Locations;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Forms.Radar
{
  public class RadarLocationsContext : RefreshableContext
  {
    public readonly Collection<LocationItemContext> Collection = new Collection<LocationItemContext>();

    public readonly StringProperty SearchRadius = new StringProperty();

    UserRef<SceneObject> _sceneObjectRef;

    public readonly IntProperty FoundCount = new IntProperty();

    public readonly BoolProperty NoLocations = new BoolProperty();

    public readonly DropDownContext DropDownMenuState = new DropDownContext();

    public readonly DropDownContext DropDownMenuTypes = new DropDownContext();

    public readonly BoolProperty IsLoading = new BoolProperty();

    /// <summary>
    /// Set once location data is available; it gates Refresh and the drop-down subscriptions.
    /// </summary>
    private bool _dataRecieved;

    protected override void Initialize(UserReadContext user)
    {
      SetDropDownLists(user);
    }

    public void Set(UserRef<SceneObject> soRef)
    {
      // Passing the same reference again causes no refresh.
      if (_sceneObjectRef == soRef)
      {
        return;
      }
      _sceneObjectRef = soRef;
      MarkAsDirty();
    }

    protected override void Subscribe(UserReadContext user)
    {
      Subscriber.Enable(user.Locations.LocationsChanged);
      // The drop-down handlers are attached only once data has been received, so filter changes
      // are tracked only when there is data to filter.
      if (_dataRecieved)
      {
        Subscriber.Enable(h => DropDownMenuState.OnItemSelected += h, h => DropDownMenuState.OnItemSelected -= h);
        Subscriber.Enable(h => DropDownMenuTypes.OnItemSelected += h, h => DropDownMenuTypes.OnItemSelected -= h);
      }
    }

    protected override void OnEnabled()
    {
      _dataRecieved = false;      
      using (var user = AppModel.ReadUserOrUseCurrent())
      {
        // A user with no map position skips the server request and counts as having data, so
        // Refresh runs on the notes already stored.
        _dataRecieved = user.MapPos == null;
      }

      if(!_dataRecieved)
      new GetLocationsCmd()
        .IfStarting(cmd => IsLoading.Set(true))
        .IfFinished(cmd =>
        {
          IsLoading.Set(false);
          // Both filters are reset to their first entry, which is "all", before the list is
          // rebuilt.
          DropDownMenuState.OnSelectItem(0);
          DropDownMenuTypes.OnSelectItem(0);
          // Renewing subscriptions matters here because Subscribe attaches the drop-down handlers
          // depending on _dataRecieved.
          MarkAsDirtyAndResubscribe();
          _dataRecieved = true;
        })
        .Execute();
    }

    protected override void Refresh(UserReadContext user)
    {
      if (!_dataRecieved)
      {
        return;
      }
      var sceneObject = _sceneObjectRef.Get(user);
      var radarRadius = sceneObject.GetBuildingLevelInfo().MineRadarRadius;
      // The range text is updated only when the building level defines a radius; otherwise the
      // previous text stays.
      if (radarRadius != null)
      {
        SearchRadius.Set(Localizer.Instance.Localize("forms-radar-rangeValue", radarRadius.Value));
      }
            
      var cachedLocs = user.Locations.CachedLocations;
      // Only notes flagged as mines are candidates.
      var notes = AppModel.LocationNotes.Get().Where(note => note.IsMine).ToList();
      var items = notes
        .Where(note => CheckResourceType(note.MineInfo.TypeId) && CheckState(user, note) && CheckUserLevel(user, note) && CheckExpiredTime(user, note))
        .Select(note => GetLocationContext(user, note, cachedLocs))
        .ToList();
      FoundCount.Set(AotFixes.AotCount(items));
      NoLocations.Set(FoundCount == 0);
      Collection.Set2(user, items);
    }

    private bool CheckExpiredTime(UserReadContext user, LocationNote note)
    {
      // Expiry is the find time plus the lifetime in days. For example, a mine found at noon with
      // TimeToLiveDays 3 stays listed until noon three days later, and also at that exact instant,
      // since the test is strictly later.
      var expiredTime = note.MineInfo.TimeFound.AddDays(note.MineInfo.TimeToLiveDays);
      if (AppModel.ServerTime.UtcNow > expiredTime)
      {
        return false;
      }
      return true;
    }

    private bool CheckUserLevel(UserReadContext user, LocationNote note)
    {
      var mineLevel = StaticData.Current.MineData.GetMineType(note.MineInfo.TypeId).Level;
      var userLevel = user.Experience.Level;
      // Level 25 is the split. Players up to level 25 don't see mines of level 4 and above, and
      // players above 25 don't see level 1 or lower. For example, a level 30 player sees a level 2
      // mine but not a level 1 one.
      if(userLevel <= 25 && mineLevel >= 4
        || userLevel > 25 && mineLevel <= 1)
      return false;
      return true;
    }

    private bool CheckResourceType(int typeId)
    {
      var type = StaticData.Current.MineData.GetMineType(typeId).ResourceType;
      // Mine types without a resource type are dropped, even under the "all" filter.
      if (type != null)
      {
        var resType = type.Value;
        // Indexes follow the order of the keys given in SetDropDownLists, and any other index
        // hides everything.
        switch (DropDownMenuTypes.Index)
        {
          case 0: //all
            return true;
          case 1: // uranium
            return resType == ResourceTypeId.Uranium;
          case 2: // titanite
            return resType == ResourceTypeId.Titanite;
          case 3: // money
            return resType == ResourceTypeId.Money;
          case 4: // goldMoney
            return resType == ResourceTypeId.GoldMoney;
          default:
            return false;
        }
      }
      return false;
    }

    private bool CheckState(UserReadContext user, LocationNote note)
    {
      switch (DropDownMenuState.Index)
      {
        case 0: //всии
          return true;
        case 1: // free
          return note.OccupantUserId == null;
        case 2: // occupied
          return note.OccupantUserId != null;
        case 3: // occupied by alliance
          // The fourth entry exists only for users in an alliance. It matches the occupant's
          // alliance id, taken from the user notes, against the user's own.
          if (note.OccupantUserId != null)
          {
            var occupationNote = AppModel.UserNotes[note.OccupantUserId.Value];
            if (user.Alliance.UserAllianceId != null && occupationNote.AllianceId != null
              && user.Alliance.UserAllianceId == occupationNote.AllianceId)
              return true;
          }
          return false;
        default:
          return false;
      }
    }

    private static LocationItemContext GetLocationContext(UserReadContext user, LocationNote note,
      IEnumerable<Location> cachedLocs)
    {
      // Matches the note to a cached Location by id.
      var cachedLoc = cachedLocs.FirstOrDefault(loc => note.Id == loc.Id);
      // A cached location without the user's units on it is still shown from its note.
      if (cachedLoc != null && !user.Units.FindInOccupatedLocationUnits().ContainsKey(cachedLoc.Id))
        return ContextUtils.Make<LocationItemContext, LocationNote>(user, note);

      // Only a location occupied by the user's units is built from the cached Location, with that
      // unit set as the one to open.
      return cachedLoc == null
        ? ContextUtils.Make<LocationItemContext, LocationNote>(user, note) 
        : ContextUtils.Make<LocationItemContext, Location>(user, cachedLoc)
          .SetUnitIdToOpen(user.Units.FindInOccupatedLocationUnits()[cachedLoc.Id].UnitId);
    }

    private void SetDropDownLists(UserReadContext user)
    {
      DropDownMenuTypes.Set("forms-radar-resourceType-all",
                            "forms-radar-resourceType-uranium",
                            "forms-radar-resourceType-titanite",
                            "forms-radar-resourceType-money",
                            "forms-radar-resourceType-goldMoney");
      var stateList = new List<string>();
      // The first three state entries are always present, so indexes 0 to 2 are stable. The
      // alliance entry is added as index 3 only for alliance members.
      stateList.AddRange(new[] { "forms-radar-state-all","forms-radar-state-free","forms-radar-state-occupied" });
      if(user.Alliance.UserAllianceId != null)
        stateList.Add("forms-radar-state-occupiedByAllience");
      DropDownMenuState.Set(stateList.ToArray());
    }
  }
}
