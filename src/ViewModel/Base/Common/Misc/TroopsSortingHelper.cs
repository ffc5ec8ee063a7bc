/*
 * Splits a troop-to-count map into per-category dictionaries for troop info views. It can sort by
 * troop group into five buckets, with paired group ids merged into one, or by kind (attacking,
 * defensive, recon) under an optional kind filter. Other helpers drop support troops unless the
 * type is Strategy, and collect the groups that support troops back. The rest apply or clear
 * selected amounts on TroopItemContext rows, which GetKindIdTroops picks out by kind. Each sorting
 * method creates new output dictionaries on every call, and the class keeps no state of its own.
 */
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;
using Assets.ViewModel.Forms.TroopsInfo.TroopsClassification;
using System.Collections.Generic;
using System.Linq;

namespace Assets.ViewModel.Base.Common.Misc
{
  public static class TroopsSortingHelper
  {
    /// <summary>
    /// Every out dictionary is created before the null check, so a null input yields five empty
    /// dictionaries rather than leaving the outputs unassigned.
    /// </summary>
    public static void FillTroopsGroops(Dictionary<SceneObjectType, TroopsCount> troops, out Dictionary<SceneObjectType, TroopsCount> infantryList, out Dictionary<SceneObjectType, TroopsCount> armouredList, out Dictionary<SceneObjectType, TroopsCount> artilleryList, out Dictionary<SceneObjectType, TroopsCount> aerospaceList, out Dictionary<SceneObjectType, TroopsCount> robotsList)
    {
      infantryList = new Dictionary<SceneObjectType, TroopsCount>();
      armouredList = new Dictionary<SceneObjectType, TroopsCount>();
      artilleryList = new Dictionary<SceneObjectType, TroopsCount>();
      aerospaceList = new Dictionary<SceneObjectType, TroopsCount>();
      robotsList = new Dictionary<SceneObjectType, TroopsCount>();
      if (troops == null)
        return;
      foreach (KeyValuePair<SceneObjectType, TroopsCount> troopEntry in troops)
      {
        // Each numbered twin id (Infantry2, Armoured2 and so on) lands in the same bucket as its
        // base id. Robots has a single id, and any other group id is dropped by the default case.
        switch (troopEntry.Key.TroopsInfo.GroupId)
        {
          case TroopsGroupId.Infantry:
          case TroopsGroupId.Infantry2:
            if (!infantryList.ContainsKey(troopEntry.Key))
            {
              infantryList.Add(troopEntry.Key, troopEntry.Value);
              continue;
            }
            // An existing key is merged using the TroopsCount + operator instead of being
            // overwritten.
            infantryList[troopEntry.Key] = infantryList[troopEntry.Key] + troopEntry.Value;
            continue;
          case TroopsGroupId.Armoured:
          case TroopsGroupId.Armoured2:
            if (!armouredList.ContainsKey(troopEntry.Key))
            {
              armouredList.Add(troopEntry.Key, troopEntry.Value);
              continue;
            }
            armouredList[troopEntry.Key] = armouredList[troopEntry.Key] + troopEntry.Value;
            continue;
          case TroopsGroupId.Artillery:
          case TroopsGroupId.Artillery2:
            if (!artilleryList.ContainsKey(troopEntry.Key))
            {
              artilleryList.Add(troopEntry.Key, troopEntry.Value);
              continue;
            }
            artilleryList[troopEntry.Key] = artilleryList[troopEntry.Key] + troopEntry.Value;
            continue;
          case TroopsGroupId.Aerospace:
          case TroopsGroupId.Aerospace2:
            if (!aerospaceList.ContainsKey(troopEntry.Key))
            {
              aerospaceList.Add(troopEntry.Key, troopEntry.Value);
              continue;
            }
            aerospaceList[troopEntry.Key] = aerospaceList[troopEntry.Key] + troopEntry.Value;
            continue;
          case TroopsGroupId.Robots:
            if (!robotsList.ContainsKey(troopEntry.Key))
            {
              robotsList.Add(troopEntry.Key, troopEntry.Value);
              continue;
            }
            robotsList[troopEntry.Key] = robotsList[troopEntry.Key] + troopEntry.Value;
            continue;
          default:
            continue;
        }
      }
    }

    public static Dictionary<SceneObjectType, TroopsCount> FilterTroopsByType(
      Dictionary<SceneObjectType, TroopsCount> troops,
      TroopType troopType)
    {
      // With Strategy every entry passes; for any other type, only troops whose SupportParameters
      // is null are kept. The result is always a new dictionary.
      return troops.Where(troop => troopType == TroopType.Strategy || troop.Key.TroopsInfo.SupportParameters == null).ToDictionary(troop => troop.Key, troop => troop.Value);
    }

    /// <summary>
    /// Appends, in iteration order, the group ids each support troop reports for its own KindId.
    /// Troops without SupportParameters add nothing, and repeated ids are not removed.
    /// </summary>
    public static List<int> GetStrategySupportGroupTroops(
      Dictionary<SceneObjectType, TroopsCount> strategyTroops)
    {
      List<int> intList = new List<int>();
      foreach (KeyValuePair<SceneObjectType, TroopsCount> strategyTroop in strategyTroops)
      {
        SupportParameters supportParameters = strategyTroop.Key.TroopsInfo.SupportParameters;
        if (supportParameters != null)
          intList.AddRange(supportParameters.GetSupportedGroup(strategyTroop.Key.TroopsInfo.KindId));
      }
      return intList;
    }

    public static void SelectKindIdTroops(
      IEnumerable<TroopItemContext> troopsCollection,
      Troops troopsLimit)
    {
      foreach (TroopItemContext troopItem in troopsCollection)
      {
        int id = troopItem.Id;
        // Skips items with no limit entry; later items that do have one are still selected.
        if (!troopsLimit.CountByType.ContainsKey(id))
          continue;
        // The limit stored under the item's Id becomes that item's custom selected amount, cast to
        // int before the call.
        troopItem.SendTroop.SelectCustomTroopsAmount((int) troopsLimit.CountByType[id]);
      }
    }

    /// <summary>
    /// Counterpart of SelectKindIdTroops: it clears the selection on every item, with no limit
    /// lookup.
    /// </summary>
    public static void UnSelectKindIdTroops(IEnumerable<TroopItemContext> troopsCollection)
    {
      foreach (TroopItemContext troops in troopsCollection)
        troops.SendTroop.UnselectMaxTroopsAmount();
    }

    public static IEnumerable<TroopItemContext> GetKindIdTroops(
      TroopsKindId kindId,
      TroopsKindIdContext attackingTroops,
      TroopsKindIdContext defensiveTroops,
      TroopsKindIdContext reconTroops)
    {
      // Attacking, Defensive and Recon return the matching context's own collection. Any other
      // kind, such as All, returns a new list joining all three in that order.
      switch (kindId)
      {
        case TroopsKindId.Attacking:
          return attackingTroops.KindIdTroops;
        case TroopsKindId.Defensive:
          return defensiveTroops.KindIdTroops;
        case TroopsKindId.Recon:
          return reconTroops.KindIdTroops;
        default:
          return attackingTroops.KindIdTroops.Concat(defensiveTroops.KindIdTroops).Concat(reconTroops.KindIdTroops).ToList();
      }
    }

    /// <summary>
    /// Each entry is handed to DefineTroopKind, which adds into these three new dictionaries. The
    /// input's keys are unique, so its Add calls never meet a duplicate.
    /// </summary>
    public static void SortTroopsByKindId(
      Dictionary<SceneObjectType, TroopsCount> troops,
      TroopsKindId filterKindId,
      out Dictionary<SceneObjectType, TroopsCount> attacking,
      out Dictionary<SceneObjectType, TroopsCount> defensive,
      out Dictionary<SceneObjectType, TroopsCount> recon)
    {
      attacking = new Dictionary<SceneObjectType, TroopsCount>();
      defensive = new Dictionary<SceneObjectType, TroopsCount>();
      recon = new Dictionary<SceneObjectType, TroopsCount>();
      foreach (KeyValuePair<SceneObjectType, TroopsCount> troopEntry in troops)
        TroopsSortingHelper.DefineTroopKind(troopEntry.Key, troopEntry.Value, filterKindId, attacking, defensive, recon);
    }

    private static void DefineTroopKind(
      SceneObjectType troop,
      TroopsCount count,
      TroopsKindId filterKindId,
      Dictionary<SceneObjectType, TroopsCount> attacking,
      Dictionary<SceneObjectType, TroopsCount> defensive,
      Dictionary<SceneObjectType, TroopsCount> recon)
    {
      // A troop goes into its kind's dictionary only when the filter is All or equals that kind;
      // for example, filter Defensive drops an Attacking troop. A troop whose own kind matches no
      // case, All included, is skipped.
      switch (troop.TroopsInfo.KindId)
      {
        case TroopsKindId.Attacking:
          if (filterKindId != TroopsKindId.All && filterKindId != TroopsKindId.Attacking)
            break;
          attacking.Add(troop, count);
          break;
        case TroopsKindId.Defensive:
          if (filterKindId != TroopsKindId.All && filterKindId != TroopsKindId.Defensive)
            break;
          defensive.Add(troop, count);
          break;
        case TroopsKindId.Recon:
          if (filterKindId != TroopsKindId.All && filterKindId != TroopsKindId.Recon)
            break;
          recon.Add(troop, count);
          break;
      }
    }
  }
}
