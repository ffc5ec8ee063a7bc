/*
 * Lists the current user's troop units that sit in other sectors, one UnitAtFrontContext per unit
 * ordered by UnitId, and sets IsEmpty when there are none. Location data is fetched through
 * commands: own locations at subscribe time when the user is in an alliance with towers, and
 * general locations whenever a row finds its location note missing. While a command runs,
 * IsLoading is true and Refresh does nothing. When the command finishes, the context is marked
 * dirty so the list is rebuilt.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Map;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.TroopsInfo;
using Assets.ViewModel.Forms.TroopsSending;
using Assets.Model.Base.Gameplay.Map.Commands;

namespace Assets.ViewModel.Forms.CommandCenter.UnitsAtFront
{
  public class UnitsAtFrontContext : RefreshableContext
  {
    public readonly Collection<UnitAtFrontContext> UnitsAtFrontList = new Collection<UnitAtFrontContext>();
    public readonly BoolProperty IsEmpty = new BoolProperty();
    public readonly BoolProperty IsLoading = new BoolProperty();
    /// <summary>
    /// Holds the alliance's occupied tower ids; it is assigned only when the alliance check in
    /// Subscribe passes.
    /// </summary>
    private IEnumerable<long> _userEmittersIdList;

    public UnitsAtFrontContext()
    {
    }

    protected override void Subscribe(UserReadContext user)
    {
      Subscriber.Enable(user.Units.OnUnitAdded);
      Subscriber.Enable(user.Units.OnUnitRemoved);
      Subscriber.Enable(user.Units.OnUnitStateChanged);
      // All three conditions must hold, or no own-location load starts.
      if (user.Alliance != null && user.Alliance.UserAllianceId.HasValue && user.Alliance.Towers != null)
      {
        _userEmittersIdList = user.Alliance.Towers.OccupiedTowerIds;
        LoadOwnLocations();
      }
    }

    protected override void Refresh(UserReadContext user)
    {
      // Refresh is skipped during a load; the finish handlers call MarkAsDirty so the rebuild
      // happens afterwards.
      if (IsLoading)
        return;

      UnitsAtFrontList.Set(CreateTroopsAtFrontList(user));
      IsEmpty.Set(UnitsAtFrontList.Count == 0);
    }

    private void LoadOwnLocations()
    {
      new GetOwnLocationsCmd(_userEmittersIdList)
        .IfStarting(wrapper => { IsLoading.Set(true); })
        .IfFinished(wrapper =>
        {
          IsLoading.Set(false);
          MarkAsDirty();
        })
        .Execute();
    }

    private void LoadLocations()
    {
      new GetLocationsCmd()
        .IfStarting(wrapper => { IsLoading.Set(true); })
        .IfFinished(wrapper =>
        {
          IsLoading.Set(false);
          // IsLoading is cleared before MarkAsDirty so the next Refresh is not skipped by its
          // loading check.
          MarkAsDirty();
        })
        .Execute();
    }

    private IEnumerable<UnitAtFrontContext> CreateTroopsAtFrontList(UserReadContext user)
    {
      var respondList = new List<UnitAtFrontContext>();
      // TroopsOrderId.All takes units under any order.
      var unitsAtFrontList = user.Units.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.InOtherSector, UnitFilterOwnerId.ThisUser, Assets.Model.Gameplay.Troops.TroopsOrderId.All).OrderBy(unit => unit.UnitId);
      foreach (var unit in unitsAtFrontList)
      {
        var state = new UnitAtFrontContext();
        // Every row that finds its location note missing starts its own GetLocationsCmd, so one
        // rebuild can issue several requests.
        state.AddOLoadLocationsHandler(LoadLocations);
        state.Set(unit.OwnerUserId, unit.TargetUserId, unit.UnitId, unit.TroopsPayload.Order);
        respondList.Add(state);
      }
      return respondList;
    }
  }
}
