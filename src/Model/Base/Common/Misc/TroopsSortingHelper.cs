/*
 * Static helpers that split a troop-count dictionary into buckets, either by troop group
 * (infantry, armoured, artillery, aerospace, robots) or by kind (attacking, defensive, recon).
 * They also filter id-keyed counts by kind and set or clear the send amounts of troop list items.
 * The bucketing methods build fresh output dictionaries on each call and read each key's
 * TroopsInfo to pick the bucket. SortTroopsByKindId hands each entry to DefineTroopKind, which
 * applies the optional kind filter. GetKindIdTroops returns the item list for one kind, or joins
 * all three lists when no kind is given.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;

namespace Assets.Model.Base.Common.Misc
{
    public static class TroopsSortingHelper
    {
        public static void FillTroopsGroops(
            Dictionary<SceneObjectType, TroopsCount> troops,
            out Dictionary<SceneObjectType, TroopsCount> infantryList,
            out Dictionary<SceneObjectType, TroopsCount> armouredList,
            out Dictionary<SceneObjectType, TroopsCount> artilleryList,
            out Dictionary<SceneObjectType, TroopsCount> aerospaceList,
            out Dictionary<SceneObjectType, TroopsCount> robotsList)
        {
            // All five outputs are created before the null check, so callers get empty
            // dictionaries rather than null even when troops is null.
            infantryList = new Dictionary<SceneObjectType, TroopsCount>();
            armouredList = new Dictionary<SceneObjectType, TroopsCount>();
            artilleryList = new Dictionary<SceneObjectType, TroopsCount>();
            aerospaceList = new Dictionary<SceneObjectType, TroopsCount>();
            robotsList = new Dictionary<SceneObjectType, TroopsCount>();

            if (troops == null)
            {
                return;
            }

            foreach (var unit in troops)
            {
                // Each group except Robots has a second id (Infantry2 and so on) that goes into
                // the same bucket; a group id matching no case is left out of every output.
                var groupId = unit.Key.TroopsInfo.GroupId;
                switch (groupId)
                {
                    case TroopsGroupId.Infantry:
                    case TroopsGroupId.Infantry2:
                        if (!infantryList.ContainsKey(unit.Key))
                            infantryList.Add(unit.Key, unit.Value);
                        else
                            infantryList[unit.Key] += unit.Value;
                        break;

                    case TroopsGroupId.Armoured:
                    case TroopsGroupId.Armoured2:
                        if (!armouredList.ContainsKey(unit.Key))
                            armouredList.Add(unit.Key, unit.Value);
                        else
                            armouredList[unit.Key] += unit.Value;
                        break;

                    case TroopsGroupId.Artillery:
                    case TroopsGroupId.Artillery2:
                        if (!artilleryList.ContainsKey(unit.Key))
                            artilleryList.Add(unit.Key, unit.Value);
                        else
                            artilleryList[unit.Key] += unit.Value;
                        break;

                    case TroopsGroupId.Aerospace:
                    case TroopsGroupId.Aerospace2:
                        if (!aerospaceList.ContainsKey(unit.Key))
                            aerospaceList.Add(unit.Key, unit.Value);
                        else
                            aerospaceList[unit.Key] += unit.Value;
                        break;

                    case TroopsGroupId.Robots:
                        if (!robotsList.ContainsKey(unit.Key))
                            robotsList.Add(unit.Key, unit.Value);
                        else
                            robotsList[unit.Key] += unit.Value;
                        break;
                }
            }
        }
        
        /// <summary>
        /// Keeps only entries whose TroopsInfo has SupportParameters, and appends the groups each
        /// of them supports for its KindId to supportGroupList. Nothing is removed from that list,
        /// so two support units that both back group 3 put 3 in it twice. troops must not be null,
        /// since it is iterated directly.
        /// </summary>
        public static Dictionary<SceneObjectType, TroopsCount> GetStrategyTroops(Dictionary<SceneObjectType, TroopsCount> troops, out List<int> supportGroupList)
        {
            var strategyTroops = new Dictionary<SceneObjectType, TroopsCount>();
            supportGroupList = new List<int>();

            foreach (var unit in troops)
            {
                var supportParameters = unit.Key.TroopsInfo.SupportParameters;
                if (supportParameters == null)
                    continue;

                var supportGroup = supportParameters.GetSupportedGroup(unit.Key.TroopsInfo.KindId);

                supportGroupList.AddRange(supportGroup);
                strategyTroops.Add(unit.Key, unit.Value);
            }
            return strategyTroops;
        }

        /// <summary>
        /// Works on raw type ids: each id is resolved through StaticData.GetObjectType and dropped
        /// if that gives null, and a null kindId keeps every resolved id. Null input returns null,
        /// but input where nothing passes returns an empty dictionary. Example: {10: 5, 11: 2} with
        /// kindId Recon keeps only the ids whose static type has KindId Recon.
        /// </summary>
        public static Dictionary<int, long> GetKindIdFilteredTroops(Dictionary<int, long> troops, TroopsKindId? kindId)
        {
            if (troops == null)
            {
                return null;
            }

            var filteredTroops = new Dictionary<int, long>();
            foreach (var unit in troops)
            {
                var troop = StaticData.GetObjectType(unit.Key);
                if (troop == null)
                {
                    continue;
                }

                // The HasValue guard is what makes a null kindId mean no filtering at all.
                if (kindId.HasValue && troop.TroopsInfo.KindId != kindId)
                {
                    continue;
                }

                filteredTroops.Add(unit.Key, unit.Value);
            }

            return filteredTroops;
        }

        /// <summary>
        /// Sets each item's send amount to its limit from troopsLimit. Types missing from the limit
        /// are skipped, and later items are still set.
        /// </summary>
        public static void SelectKindIdTroops(Collection<TroopItemContext> troopsCollection, Troops troopsLimit)
        {
            foreach (var troopContext in troopsCollection)
            {
                // The item Id is used directly as the key into CountByType, so item ids and limit
                // keys must be the same type ids.
                var type = troopContext.Id;
                if (!troopsLimit.CountByType.ContainsKey(type))
                {
                    continue;
                }

                troopContext.SendTroop.SelectCustomTroopsAmount((int) troopsLimit.CountByType[type]);
            }
        }

        /// <summary>
        /// Clears every item through UnselectMaxTroopsAmount; unlike SelectKindIdTroops it reads no
        /// limit.
        /// </summary>
        public static void UnSelectKindIdTroops(Collection<TroopItemContext> troopsCollection)
        {
            foreach (var troopContext in troopsCollection)
            {
                troopContext.SendTroop.UnselectMaxTroopsAmount();
            }
        }

        /// <summary>
        /// A set kindId returns that context's own KindIdTroops. A null kindId, or a value matching
        /// none of the cases, returns a new list of attacking, then defensive, then recon items.
        /// That list is built once by ToList, so items added to the contexts later do not appear in
        /// it.
        /// </summary>
        public static IEnumerable<TroopItemContext> GetKindIdTroops(TroopsKindId? kindId, TroopsKindIdContext attackingTroops, TroopsKindIdContext defensiveTroops, TroopsKindIdContext reconTroops)
        {
            if (kindId.HasValue)
            {
                switch (kindId.Value)
                {
                    case TroopsKindId.Attacking:
                        return attackingTroops.KindIdTroops;
                    case TroopsKindId.Defensive:
                        return defensiveTroops.KindIdTroops;
                    case TroopsKindId.Recon:
                        return reconTroops.KindIdTroops;
                }
            }

            return attackingTroops.KindIdTroops.Concat(defensiveTroops.KindIdTroops).Concat(reconTroops.KindIdTroops).ToList();
        }

        /// <summary>
        /// With filterKindId set, only the matching dictionary is filled and the other two stay
        /// empty; troops must not be null.
        /// </summary>
        public static void SortTroopsByKindId(Dictionary<SceneObjectType, TroopsCount> troops, TroopsKindId? filterKindId,
            out Dictionary<SceneObjectType, TroopsCount> attacking,
            out Dictionary<SceneObjectType, TroopsCount> defensive,
            out Dictionary<SceneObjectType, TroopsCount> recon)
        {
            attacking = new Dictionary<SceneObjectType, TroopsCount>();
            defensive = new Dictionary<SceneObjectType, TroopsCount>();
            recon = new Dictionary<SceneObjectType, TroopsCount>();

            foreach (var unit in troops)
            {
                DefineTroopKind(unit.Key, unit.Value, filterKindId, attacking, defensive, recon);
            }
        }

        /// <summary>
        /// Adds troop to the dictionary for its KindId when there is no filter or the filter equals
        /// that kind; other kinds are ignored. Example: a Defensive troop with the filter set to
        /// Attacking is skipped, but with a null filter it goes into defensive. Add throws
        /// ArgumentException if the troop is already in the target dictionary.
        /// </summary>
        public static void DefineTroopKind(SceneObjectType troop, TroopsCount count, TroopsKindId? filterKindId, Dictionary<SceneObjectType, TroopsCount> attacking, Dictionary<SceneObjectType, TroopsCount> defensive, Dictionary<SceneObjectType, TroopsCount> recon)
        {
            switch (troop.TroopsInfo.KindId)
            {
                case TroopsKindId.Attacking:
                    if (!filterKindId.HasValue || (filterKindId.Value == TroopsKindId.Attacking && filterKindId.HasValue))
                    {
                        attacking.Add(troop, count);
                    }
                    break;

                case TroopsKindId.Defensive:
                    if (!filterKindId.HasValue || (filterKindId.Value == TroopsKindId.Defensive && filterKindId.HasValue))
                    {
                        defensive.Add(troop, count);
                    }
                    break;

                case TroopsKindId.Recon:
                    if (!filterKindId.HasValue || (filterKindId.Value == TroopsKindId.Recon && filterKindId.HasValue))
                    {
                        recon.Add(troop, count);
                    }
                    break;

            }
        }

    }
}
