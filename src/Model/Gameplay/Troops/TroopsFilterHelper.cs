/*
 * Builds troop tallies keyed by troop type id, with each value the summed count, for one chosen
 * filter category. The counts come from three places: the user's own troops, units returned by the
 * unit registry, and units standing at a tower location that the alliance holds. MergeDictionaries
 * combines them by adding counts for matching type ids. ConvertTroopsList turns such a tally into
 * TroopsCount entries keyed by SceneObjectType. The mutation helpers then keep only types with a
 * negative level-1 antigen and cap the amount by an antigen budget.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.ViewModel.Controls;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Map;
using UnityEngine;

namespace Assets.Model.Gameplay.Troops
{
    /// <summary>
    /// Хелпер фильтрации юнитов
    /// </summary>
    public class TroopsFilterHelper
    {
        /// <summary>
        /// Optional criteria read by GetFilteredTroops. Which fields matter depends on the
        /// category, and a null field adds no restriction.
        /// </summary>
        public struct FilterSettings
        {
            /// <summary>
            /// Owner user id; narrows AllyUnit and both emitter categories to one owner's units.
            /// </summary>
            public long? OwnerId;
            /// <summary>
            /// Unit id; narrows ThisUserInOtherSector and Moving to a single unit.
            /// </summary>
            public long? UnitId;
            /// <summary>
            /// Target id; the target user for ThisUserInOtherSector and Moving, and the location id
            /// for the emitter categories, where its absolute value is matched.
            /// </summary>
            public long? TargetId;
            public MapObjectTypeId MapObjTypeId;
            public int? TowerUnitSlotId;
        }

        public struct Filter
        {
            public TroopsFilterCategories CategoryFilter;
            public TroopsKindId? KindIdfilter;
        }

        /// <summary>
        /// Sends each category to its source with fixed owner, order and state arguments. Sector
        /// categories use InThisSector, bunker troops use the Bunker order, and travelling troops
        /// use InOtherSector or Moving.
        /// </summary>
        public static Dictionary<int, long> GetFilteredTroops(UserReadContext user, TroopsFilterCategories filter, FilterSettings settings)
        {
            switch (filter)
            {
                case TroopsFilterCategories.AllFriendly:
                    return GetAllFriendlyTroops(user);

                case TroopsFilterCategories.ThisUserAll:
                    return user.Troops.Get().CountByType;

                case TroopsFilterCategories.AllyUnitsAll:
                    return GetTroops(user, UnitFilterOwnerId.Ally, TroopsOrderId.All, null, filterStateId: UnitFilterStateId.InThisSector);

                case TroopsFilterCategories.AllyUnit:
                    return GetTroops(user, UnitFilterOwnerId.Ally, TroopsOrderId.All, settings.OwnerId,
                        filterStateId: UnitFilterStateId.InThisSector);

                case TroopsFilterCategories.ThisUserInBunker:
                    return GetTroops(user, UnitFilterOwnerId.ThisUser, TroopsOrderId.Bunker, null);

                case TroopsFilterCategories.ThisUserInOtherSector:
                    return GetTroops(user, UnitFilterOwnerId.ThisUser, TroopsOrderId.All, null, targetUserId: settings.TargetId, filterStateId: UnitFilterStateId.InOtherSector, unitId : settings.UnitId);

                case TroopsFilterCategories.Moving:
                    return GetTroops(user, UnitFilterOwnerId.Any, TroopsOrderId.All, null, targetUserId: settings.TargetId, filterStateId: UnitFilterStateId.Moving, unitId: settings.UnitId);

                // Both emitter categories take the same path, and a null OwnerId counts units of
                // every owner at the location.
                case TroopsFilterCategories.AllUnitsInEmitter:
                    return GetTroopsInLocation(user, settings.TargetId, settings.OwnerId);

                case TroopsFilterCategories.AllyUnitInEmitter:
                    return GetTroopsInLocation(user, settings.TargetId, settings.OwnerId);

                // Unlisted categories give null, not an empty dictionary, so callers must handle
                // both.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Walks troops when it is non-null, otherwise looses, so at least one of the two must be
        /// given. Example: troops {5:10}, looses {5:3, 7:2}, report true gives one entry for type 5
        /// with Total 10 and Loose 3, and type 7 is dropped. With troops null, TotalCount is left
        /// unset.
        /// </summary>
        public static Dictionary<SceneObjectType, TroopsCount> ConvertTroopsList(Dictionary<int, long> troops, Dictionary<int, long> looses, bool usedInBattleReport)
        {
            var listToConvert = troops ?? looses;
            var returnedList = new Dictionary<SceneObjectType, TroopsCount>();

            foreach (var item in listToConvert)
            {
                var troop = new TroopsCount();
                var loose = 0L;
                if (looses != null)
                    looses.TryGetValue(item.Key, out loose);

                if (usedInBattleReport)
                {
                    troop.LooseCount = loose;
                }

                long totalTroopsCount;
                if (troops != null && troops.TryGetValue(item.Key, out totalTroopsCount))
                    troop.TotalCount = totalTroopsCount;

                returnedList.Add(StaticData.GetObjectType(item.Key), troop);
            }

            // An empty result becomes null, which GetAvailableForMutationTroops checks for.
            return returnedList.Any() ? returnedList : null;
        }

        /// <summary>
        /// предполагается что эта функция вызывается только для юнитов, доступных для мутации
        /// </summary>
        public static Dictionary<SceneObjectType, TroopsCount> GetAvailableForMutationTroops(Dictionary<int, long> troops, double maxAntigen)
        {
            var troopsInContainers = ConvertTroopsList(troops, null, false);
            var troopsAvailableForMutation = new Dictionary<SceneObjectType, TroopsCount>();

            // When there is nothing to convert, it returns an empty dictionary rather than null.
            if (troopsInContainers == null)
                return troopsAvailableForMutation;

            // Keeps only types whose level-1 antigen is negative and that have a total count.
            var availableTroopsInfo = troopsInContainers.Where(troop => troop.Key.TroopsInfo.GetLevelInfo(1).Antigen < 0 && troop.Value.TotalCount.HasValue);
            foreach (var troopOption in availableTroopsInfo)
                troopsAvailableForMutation.Add(troopOption.Key, troopOption.Value);
            
            return troopsAvailableForMutation;
        }

        /// <summary>
        /// Returns null for a non-negative antigen, otherwise the smaller of troopsAmount and the
        /// count the budget allows. Example: maxAntigen 100, troopAntigen -30 gives 100 / -30 =
        /// -3.33, truncated to -3, absolute value 3, so amount 5 becomes 3 and amount 2 stays 2.
        /// </summary>
        public static long? GetAvailableForMutationTroopsAmount(double troopAntigen, double maxAntigen, long troopsAmount)
        {
            if (troopAntigen >= 0)
                return null;

            var maxTroopsAmount = Mathf.Abs((int)((float)maxAntigen / (float)troopAntigen));
            return troopsAmount > maxTroopsAmount ? maxTroopsAmount : troopsAmount;
        }

        /// <summary>
        /// Ally troops in this sector are gathered first, and the user's own counts are added into
        /// that fresh dictionary.
        /// </summary>
        static private Dictionary<int, long> GetAllFriendlyTroops(UserReadContext context)
        {
            var troops = GetTroops(context, UnitFilterOwnerId.Ally, TroopsOrderId.All, null, filterStateId: UnitFilterStateId.InThisSector);
            return MergeDictionaries(troops, context.Troops.Get().CountByType);
        }

        /// <summary>
        /// Asks the unit registry for troop units matching state, owner and order. It then drops
        /// units that fail the optional user, target or unit id checks or that carry no troops, and
        /// sums the rest into a new dictionary.
        /// </summary>
        static private Dictionary<int, long> GetTroops(UserReadContext context, UnitFilterOwnerId owner, TroopsOrderId orderId, long? userId, long? targetUserId = null, UnitFilterStateId filterStateId = UnitFilterStateId.InThisSector, long? unitId = null)
        {
            var troops = new Dictionary<int, long>();
            var units = context.Units.GetUnits(UnitFilterTypeId.Troops, filterStateId, owner, orderId);

            foreach (var unit in units)
            {
                if (userId != null && unit.OwnerUserId != userId)
                    continue;

                if (targetUserId != null && unit.TargetUserId != targetUserId ||
                    unitId != null && unit.UnitId != unitId ||
                    unit.TroopsPayload.Troops == null)
                    continue;

                troops = MergeDictionaries(troops, unit.TroopsPayload.Troops.CountByType);
            }
            return troops;
        }

        /// <summary>
        /// Returns an empty dictionary when no target is given or no matching location is cached.
        /// </summary>
        static private Dictionary<int, long> GetTroopsInLocation(UserReadContext user, long? targetUserId, long? ownerId)
        {
            var troops = new Dictionary<int, long>();

            if (targetUserId == null)
                return troops;

            var locations = user.Locations.CachedLocations;
            // The location must have tower data and appear among the alliance's occupied tower
            // ids. Its id is compared with the absolute target value, so -12 and 12 both match
            // location 12.
            var location =
                locations.FirstOrDefault(l => l.GameData.TowerData != null && user.Alliance.Towers.OccupiedTowerIds.Contains(l.Id) && l.Id == System.Math.Abs(targetUserId.Value));

            if (location == null)
                return troops;

            var units = location.GameData.WorldData.Units.Where(u => ownerId == null || u.OwnerUserId == ownerId);

            foreach (var unit in units)
            {
                if (unit.TroopsPayload == null || unit.TroopsPayload.Troops == null)
                    continue;

                troops = MergeDictionaries(troops, unit.TroopsPayload.Troops.CountByType);
            }
            

            return troops;
        }

        /// <summary>
        /// Adds donor counts into returnedArray in place and returns that same instance; donorArray
        /// is only read. Example: {1:5} merged with {1:2, 3:4} becomes {1:7, 3:4}.
        /// </summary>
        static private Dictionary<int, long> MergeDictionaries(Dictionary<int, long> returnedArray, Dictionary<int, long> donorArray)
        {
            foreach (var pair in donorArray)
            {
                if (!returnedArray.ContainsKey(pair.Key))
                    returnedArray.Add(pair.Key, pair.Value);
                else
                    returnedArray[pair.Key] += pair.Value;
            }

            return returnedArray;
        }
    }
}
