/*
 * Builds the troop rows for the sector view: two general category rows for the current user come
 * first, followed by rows for ally reinforcement units that have a state in the target sector.
 * Refresh rebuilds the whole collection from the user context, and RefreshFake fills it with
 * placeholder items instead. Each row is created through ContextUtils.Make from a Params object
 * that gives its owner, filter category and, for general rows, a count and a title.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Map;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Misc;

namespace Assets.ViewModel.Forms.CommandCenter.TroopsInSector
{
  public class TroopsInSectorContext : RefreshableContext
  {
    public readonly Collection<TroopInSectorItemContext> TroopsInSectorList = new Collection<TroopInSectorItemContext>();
    /// <summary>
    /// Each entry becomes one general row, with its value passed on as that row's GeneralTitle.
    /// </summary>
    private readonly Dictionary<Assets.Model.Gameplay.Troops.TroopsFilterCategories, string> _troopsCategory = new Dictionary<Assets.Model.Gameplay.Troops.TroopsFilterCategories, string> { { Assets.Model.Gameplay.Troops.TroopsFilterCategories.AllFriendly, "forms-commandCenter-inSectorFriendlyTroops" }, { Assets.Model.Gameplay.Troops.TroopsFilterCategories.ThisUserInBunker, "forms-commandCenter-inSectorTroopsInBunker" } };

    /// <summary>
    /// Enables the unit add, remove and state-change events and the troop-change event for this
    /// context's refresh mechanism.
    /// </summary>
    protected override void Subscribe(UserReadContext user)
    {
      Subscriber.Enable(user.Units.OnUnitAdded);
      Subscriber.Enable(user.Units.OnUnitRemoved);
      Subscriber.Enable(user.Units.OnUnitStateChanged);
      Subscriber.Enable(user.Troops.OnTroopsChanged);
    }

    protected override void Refresh(UserReadContext user)
    {
      // General rows come before ally rows, and Set replaces the list contents with the
      // concatenated sequence.
      TroopsInSectorList.Set(GetGeneralTroopsCategories(user).Concat(GetAllyTroopsOwners(user)));
    }

    protected override void RefreshFake()
    {
      // Fills the list with ten placeholder items in place of real data.
      CollectionUtils.SetFake<TroopInSectorItemContext>(TroopsInSectorList, 10);
    }

    private static IEnumerable<TroopInSectorItemContext> GetAllyTroopsOwners(UserReadContext user)
    {
      // Keeps only ally troops under a reinforcement order whose StateInTargetSector is set,
      // sorted by UnitId so rows keep a stable order between refreshes; ToList lets the count
      // check and the Select share one enumeration.
      var unitsList = user.Units
        .GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.Any, UnitFilterOwnerId.Ally, Model.Gameplay.Troops.TroopsOrderId.Reinforcement)
        .Where(unit => unit.StateInTargetSector != null)
        .OrderBy(unit => unit.UnitId)
        .ToList();
      // When no unit qualifies, a single row flagged both First and IsEmpty is returned, so the
      // ally part of the list still has one entry.
      if (unitsList.Count == 0)
        return new[] { ContextUtils.Make<TroopInSectorItemContext, TroopInSectorItemContext.Params>(user, new TroopInSectorItemContext.Params { First = true, IsEmpty = true }) };
      // Only index 0 is marked First, so three units give First as true, false, false; each unit
      // gets its own row, so an owner with two units appears twice.
      return unitsList.Select((unit, i) => ContextUtils.Make<TroopInSectorItemContext, TroopInSectorItemContext.Params>(user, new TroopInSectorItemContext.Params { First = i == 0, OwnerId = unit.OwnerUserId, FilterCategories = Assets.Model.Gameplay.Troops.TroopsFilterCategories.AllyUnit }));
    }

    private IEnumerable<TroopInSectorItemContext> GetGeneralTroopsCategories(UserReadContext user)
    {
      // The rows are built lazily when Set enumerates them, each owned by the current user and
      // carrying its category's count from GetTroopsAmoumt.
      return _troopsCategory.Select(category => ContextUtils.Make<TroopInSectorItemContext, TroopInSectorItemContext.Params>(user, new TroopInSectorItemContext.Params { OwnerId = user.Id, FilterCategories = category.Key, GeneralTroopsAmount = GetTroopsAmoumt(user, category.Key), GeneralTitle = category.Value }));
    }

    private int GetTroopsAmoumt(UserReadContext user, Assets.Model.Gameplay.Troops.TroopsFilterCategories filter)
    {
      switch (filter)
      {
        case Assets.Model.Gameplay.Troops.TroopsFilterCategories.AllFriendly:
          // Adds ally troops in the sector to the capacity of the user's own troops, cast to int:
          // 40 ally troops plus a capacity of 25 gives 65.
          return user.Units.GetAllyTroopsInSectorAmount() + (int)user.Troops.Get().Capacity();
        case Assets.Model.Gameplay.Troops.TroopsFilterCategories.ThisUserInBunker:
          return user.Units.GetTroopsInBunkerAmount();
        // Categories without a case get a count of zero.
        default:
          return 0;
      }
    }
  }
}
