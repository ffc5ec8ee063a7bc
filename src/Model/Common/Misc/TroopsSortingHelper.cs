/*
 * Splits, filters and selects troops for the troops info lists. Dictionaries keyed by
 * SceneObjectType are divided by strategy support parameters, by troop group into five lists with
 * paired group ids merged, and by kind into attacking, defensive and recon with an optional kind
 * filter. SortTroopsByKindId routes every entry through DefineTroopKind. The remaining methods
 * apply limits to TroopItemContext items, clear their selection, or pick the item list for a kind,
 * and each split builds new dictionaries without shared state.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Forms.TroopsInfo.TroopsClassification;
using Assets.Model.Gameplay.Troops;

using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;
namespace Assets.Model.Common.Misc
{
    public static class TroopsSortingHelper
    {
        /// <summary>
        /// With TroopType.Strategy every entry is kept, and for any other type only troops without
        /// support parameters remain. The result is a new dictionary, so removing entries from it
        /// leaves troops untouched.
        /// </summary>
        public static Dictionary<SceneObjectType, TroopsCount> FilterTroopsByType(
            Dictionary<SceneObjectType, TroopsCount> troops,
            Assets.ViewModel.Base.Common.Misc.TroopType troopType)
        {
            return troops.Where(troop => troopType == Assets.ViewModel.Base.Common.Misc.TroopType.Strategy || troop.Key.TroopsInfo.SupportParameters == null).ToDictionary(troop => troop.Key, troop => troop.Value);
        }

        /// <summary>
        /// Concatenates the supported group ids of every troop that has support parameters, keeping
        /// duplicates, so an id returned for two troops appears twice. Troops without support
        /// parameters add nothing.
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

        /// <summary>
        /// The five out dictionaries are created before the null check, so a null troops still
        /// yields five empty dictionaries rather than nulls. Each pair of group ids, such as
        /// Infantry and Infantry2, feeds one list, Robots has its own, and a group id outside the
        /// nine handled ends up in no list.
        /// </summary>
        public static void FillTroopsGroops(
            Dictionary<SceneObjectType, TroopsCount> troops,
            out Dictionary<SceneObjectType, TroopsCount> infantryList,
            out Dictionary<SceneObjectType, TroopsCount> armouredList,
            out Dictionary<SceneObjectType, TroopsCount> artilleryList,
            out Dictionary<SceneObjectType, TroopsCount> aerospaceList,
            out Dictionary<SceneObjectType, TroopsCount> robotsList)
        {
            infantryList = new Dictionary<SceneObjectType, TroopsCount>();
            armouredList = new Dictionary<SceneObjectType, TroopsCount>();
            artilleryList = new Dictionary<SceneObjectType, TroopsCount>();
            aerospaceList = new Dictionary<SceneObjectType, TroopsCount>();
            robotsList = new Dictionary<SceneObjectType, TroopsCount>();

            if (troops == null)
            {
                return;
            }

            foreach (var troop in troops)
            {
                switch (troop.Key.TroopsInfo.GroupId)
                {
                    case TroopsGroupId.Infantry:
                    case TroopsGroupId.Infantry2:
                        {
                            if (!infantryList.ContainsKey(troop.Key))
                            {
                                infantryList.Add(troop.Key, troop.Value);
                            }
                            else
                            {
                                infantryList[troop.Key] += troop.Value;
                            }

                            break;
                        }

                    case TroopsGroupId.Armoured:
                    case TroopsGroupId.Armoured2:
                        {
                            if (!armouredList.ContainsKey(troop.Key))
                            {
                                armouredList.Add(troop.Key, troop.Value);
                            }
                            else
                            {
                                armouredList[troop.Key] += troop.Value;
                            }

                            break;
                        }

                    case TroopsGroupId.Artillery:
                    case TroopsGroupId.Artillery2:
                        {
                            if (!artilleryList.ContainsKey(troop.Key))
                            {
                                artilleryList.Add(troop.Key, troop.Value);
                            }
                            else
                            {
                                artilleryList[troop.Key] += troop.Value;
                            }

                            break;
                        }

                    case TroopsGroupId.Aerospace:
                    case TroopsGroupId.Aerospace2:
                        {
                            if (!aerospaceList.ContainsKey(troop.Key))
                            {
                                aerospaceList.Add(troop.Key, troop.Value);
                            }
                            else
                            {
                                aerospaceList[troop.Key] += troop.Value;
                            }

                            break;
                        }

                    case TroopsGroupId.Robots:
                        {
                            if (!robotsList.ContainsKey(troop.Key))
                            {
                                robotsList.Add(troop.Key, troop.Value);
                            }
                            else
                            {
                                robotsList[troop.Key] += troop.Value;
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Does in one pass what the two methods above do separately: it keeps only troops with
        /// support parameters and appends their supported group ids to supportGroupList, duplicates
        /// included. troops is enumerated directly, so it must not be null.
        /// </summary>
        public static Dictionary<SceneObjectType, TroopsCount> GetStrategyTroops(
            Dictionary<SceneObjectType, TroopsCount> troops,
            out List<int> supportGroupList)
        {
            var resultDictionary = new Dictionary<SceneObjectType, TroopsCount>();
            supportGroupList = new List<int>();

            foreach (var troop in troops)
            {
                var supportParams = troop.Key.TroopsInfo.SupportParameters;
                if (supportParams == null)
                {
                    continue;
                }
                
                var group = supportParams.GetSupportedGroup(troop.Key.TroopsInfo.KindId);
                supportGroupList.AddRange(group);
                resultDictionary.Add(troop.Key, troop.Value);
            }

            return resultDictionary;
        }

        /// <summary>
        /// A null input gives null rather than an empty dictionary. Ids without a static object
        /// type are dropped, and with a kind filter only matching troops stay, e.g. {101: 5, 102:
        /// 3} where only 101 is Recon gives {101: 5} for Recon and both entries for a null filter.
        /// </summary>
        public static Dictionary<int, long> GetKindIdFilteredTroops(Dictionary<int, long> troops, TroopsKindId? kindId)
        {
            if (troops == null)
            {
                return null;
            }

            var outDictionary = new Dictionary<int, long>();
            foreach (var troop in troops)
            {
                var sot = StaticData.GetObjectType(troop.Key);
                if (sot == null)
                {
                    continue;
                }

                if (kindId != null && (sot.TroopsInfo.KindId != kindId))
                {
                    continue;
                }

                outDictionary.Add(troop.Key, troop.Value);
            }

            return outDictionary;
        }

        /// <summary>
        /// Sets each item's selection to the amount the limit holds for its type, matching the
        /// item's Id against the limit's keys. Items absent from the limit keep their current
        /// selection.
        /// </summary>
        public static void SelectKindIdTroops(IEnumerable<TroopItemContext> troopsCollection, Troops troopsLimit)
        {
            foreach (var troop in troopsCollection)
            {
                var troopId = troop.Id;

                // Skips troops missing from the limit and goes on with the later items.
                if (!troopsLimit.CountByType.ContainsKey(troopId))
                {
                    continue;
                }

                // The long count is narrowed to int, which wraps for amounts beyond the int range.
                troop.SendTroop.SelectCustomTroopsAmount((int)troopsLimit.CountByType[troopId]);
            }
        }

        /// <summary>
        /// Clears the selection on every item passed, with no filtering by kind or limit.
        /// </summary>
        public static void UnSelectKindIdTroops(IEnumerable<TroopItemContext> troopsCollection)
        {
            foreach (var troop in troopsCollection)
            {
                troop.SendTroop.UnselectMaxTroopsAmount();
            }
        }

        public static IEnumerable<TroopItemContext> GetKindIdTroops(
            TroopsKindId? kindId,
            TroopsKindIdContext attackingTroops,
            TroopsKindIdContext defensiveTroops,
            TroopsKindIdContext reconTroops)
        {
            // A specific kind returns that context's own collection. A null kind, or a value
            // outside the three cases, returns a new list joining attacking, defensive and recon
            // items in that order.
            if (kindId != null)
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
        /// The three out dictionaries start empty on every call, so no entries carry over between
        /// sorts.
        /// </summary>
        public static void SortTroopsByKindId(
            Dictionary<SceneObjectType, TroopsCount> troops,
            TroopsKindId? filterKindId,
            out Dictionary<SceneObjectType, TroopsCount> attacking,
            out Dictionary<SceneObjectType, TroopsCount> defensive,
            out Dictionary<SceneObjectType, TroopsCount> recon)
        {
            attacking = new Dictionary<SceneObjectType, TroopsCount>();
            defensive = new Dictionary<SceneObjectType, TroopsCount>();
            recon = new Dictionary<SceneObjectType, TroopsCount>();

            foreach (var troop in troops)
            {
                DefineTroopKind(troop.Key, troop.Value, filterKindId, attacking, defensive, recon);
            }
        }

        /// <summary>
        /// Adds troop to the dictionary of its own kind only when filterKindId is null or the same
        /// kind, and a kind outside the three is dropped. Add throws if troop is already in that
        /// dictionary, so one type must not be passed twice into the same dictionaries;
        /// SortTroopsByKindId avoids this because its source keys are unique.
        /// </summary>
        public static void DefineTroopKind(
            SceneObjectType troop,
            TroopsCount count,
            TroopsKindId? filterKindId,
            Dictionary<SceneObjectType, TroopsCount> attacking,
            Dictionary<SceneObjectType, TroopsCount> defensive,
            Dictionary<SceneObjectType, TroopsCount> recon)
        {
            switch (troop.TroopsInfo.KindId)
            {
                case TroopsKindId.Attacking:
                    {
                        if (filterKindId == null || filterKindId == TroopsKindId.Attacking)
                        {
                            attacking.Add(troop, count);
                        }
                    }

                    break;
                case TroopsKindId.Defensive:
                    {
                        if (filterKindId == null || filterKindId == TroopsKindId.Defensive)
                        {
                            defensive.Add(troop, count);
                        }
                    }

                    break;
                case TroopsKindId.Recon:
                    {
                        if (filterKindId == null || filterKindId == TroopsKindId.Recon)
                        {
                            recon.Add(troop, count);
                        }
                    }

                    break;
            }
        }
    }
}
