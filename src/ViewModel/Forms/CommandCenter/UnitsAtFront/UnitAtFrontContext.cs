/*
 * Represents one row in the units-at-front list: a unit of the user that sits in another sector,
 * together with display data about its target. Set stores the ids and order, then fills the name,
 * map position and avatar from location notes when the target id is negative or from user notes
 * otherwise. When a location note is missing, the OnLoadLocations handler is raised and the
 * display fields are left as they were. OnOpenCallback later uses the stored ids to open the
 * troops-sending form for a positive target id or the troops-info form otherwise.
 */
using System;
using Assets.Model;
using Assets.Model.Common.Misc;
using UnitHelper = Assets.ViewModel.Base.Common.Misc.UnitHelper;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.TroopsInfo;
using Assets.ViewModel.Forms.TroopsSending;
using Assets.ViewModel.Base;
using Assets.Model.Base.Gameplay.Map;
using Assets.ViewModel.Base.Forms.TroopsSending;

namespace Assets.ViewModel.Forms.CommandCenter.UnitsAtFront
{
  public class UnitAtFrontContext : SimpleContext
  {
    public readonly UserNoteContext User = new UserNoteContext();
    public readonly IntProperty OrderId = new IntProperty();
    public readonly StringProperty Name = new StringProperty();
    public readonly StringProperty MapPos = new StringProperty();
    public readonly BoolProperty IsMineLocation = new BoolProperty();
    public readonly AvatarExtendedContext AvatarContext = new AvatarExtendedContext();
    public readonly IntProperty LocationAvatarId = new IntProperty();

    /// <summary>
    /// These ids and the order are kept so OnOpenCallback can build the form state long after Set
    /// has run.
    /// </summary>
    private long _ownerId;
    private long _targetUserId;
    private long _unitId;
    private bool _isEmitterSquad;
    private TroopsOrderId _orderId;

    public event Action OnLoadLocations;

    public void Set(long ownerId, long targetId, long unitId, TroopsOrderId orderId)
    {
      _ownerId = ownerId;
      _targetUserId = targetId;
      _unitId = unitId;
      _orderId = orderId;
      // Reset on every Set because SetInfo only ever sets it to true, for a location with tower
      // info.
      _isEmitterSquad = false;
      // A negative target id marks a location rather than a user.
      IsMineLocation.Set(targetId < 0);
      SetInfo(targetId);
      User.Set(targetId);
      // OrderId exposes the index that UnitHelper returns, not the raw enum value.
      OrderId.Set((int)UnitHelper.GetOrderIdIndex(orderId));
    }

    /// <summary>
    /// Returns this so the call can be chained before Set.
    /// </summary>
    public UnitAtFrontContext AddOLoadLocationsHandler(Action handler)
    {
      OnLoadLocations += handler;
      return this;
    }

    private void SetInfo(long targetId)
    {
      string name;
      MapPos mapPos;
      // Set calls SetInfo, so the handler is added through AddOLoadLocationsHandler before Set.
      if (targetId < 0)
      {
        // Location notes are looked up by the absolute id, so a target id of -42 reads note 42.
        var targetNote = AppModel.LocationNotes[Math.Abs(targetId)];
        if (targetNote == null)
        {
          // Without a handler nothing is requested; in both cases the early return leaves Name and
          // MapPos untouched.
          if (OnLoadLocations != null)
          {
            OnLoadLocations();
          }
          return;
        }
        name = targetNote.Name;
        mapPos = targetNote.MapPos;
        AvatarContext.Set(targetNote);
        // Marks an emitter squad when the location has tower info; this flag reaches the
        // troops-info form as IsEmitter.
        _isEmitterSquad = targetNote.TowerInfo != null;
      }
      else
      {
        var targetNote = AppModel.UserNotes[targetId];
        if (targetNote == null)
        {
          // A missing user note leaves the fields unchanged and raises no load request.
          return;
        }
        name = targetNote.SectorName;
        mapPos = targetNote.MapPos;
        AvatarContext.Set(targetNote);
      }
      Name.Set(name);
      // A position with X 12 and Y 7 shows as "x: 12; y: 7"; a null position shows question marks.
      MapPos.Set(mapPos != null ? string.Format("x: {0}; y: {1}", mapPos.X, mapPos.Y) : "x: ??; y: ??");
    }

    public void OnOpenCallback()
    {
      // Only positive ids open the sending form; zero and negative ids go to the info form.
      if (_targetUserId > 0)
      {
        OpenTroopsSendingForm(_ownerId, _targetUserId, _unitId, _orderId);
      }
      else
      {
        OpenTroopsInfoForm(_ownerId, _targetUserId, _unitId, _orderId);
      }
    }

    public void OpenTroopsInfoForm(long userId, long targetUserId, long unitId, TroopsOrderId orderId)
    {
      // The category is fixed to ThisUserInOtherSector, and IsEmitter reflects the last SetInfo.
      AppViewModel.Forms.Open(FormType.TroopsInfo, new TroopsInfoContext.State
      {
        OwnerId = userId,
        TargetId = targetUserId,
        UnitId = unitId,
        FilterCategory = Assets.Model.Gameplay.Troops.TroopsFilterCategories.ThisUserInOtherSector,
        OrderId = orderId,
        IsEmitter = _isEmitterSquad
      });
    }

    public void OpenTroopsSendingForm(long userId, long targetUserId, long unitId, TroopsOrderId orderId)
    {
      // The newbie check runs only when the unit's owner is the logged-in user, and in that branch
      // the form is opened from the callback given to CheckAndWarnNewbie.
      if (AppModel.UserId == userId)
      {
        TroopsSendingHelper.CheckAndWarnNewbie(AppModel.UserNotes[targetUserId], orderId, () =>
         {
           OpenTroopsSendingFormCallback(userId, targetUserId, unitId, orderId);
         });
      }
      else
      {
        OpenTroopsSendingFormCallback(userId, targetUserId, unitId, orderId);
      }
    }

    private void OpenTroopsSendingFormCallback(long userId, long targetUserId, long unitId, TroopsOrderId orderId)
    {
      AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
      {
        FilterSettings = new TroopsFilterHelper.FilterSettings { OwnerId = userId, TargetId = targetUserId, UnitId = unitId },
        Filter = new TroopsFilterHelper.Filter { CategoryFilter = Assets.Model.Gameplay.Troops.TroopsFilterCategories.ThisUserInOtherSector },
        OrderId = orderId
      });
    }
  }
}
