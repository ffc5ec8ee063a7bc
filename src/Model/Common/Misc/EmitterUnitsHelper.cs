/*
 * Reads the units stationed in a location's target sector and splits them into the current user's
 * units and other players' units. It then builds TroopInSectorItemContext rows for the emitter
 * troop list. Category rows carry the negated location id, and CheckUserSquadAmountInEmitter
 * accepts that id through Math.Abs.
 */
namespace Assets.Model.Common.Misc
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Assets.Model.Gameplay;
    using Assets.Model.Gameplay.Common;
    using Assets.Model.Gameplay.Locations;
    using Assets.Model.Gameplay.Troops;
    using Assets.Model.Gameplay.Units;
    using Assets.ViewModel.Common.Contextes.Core;
    using Assets.ViewModel.Forms.CommandCenter.TroopsInSector;

    public static class EmitterUnitsHelper
    {
        public static List<Unit> GetAllyUnits(Location location)
        {
            // Other players' units are ordered by UnitId. The current user's units, selected
            // below, keep the world-data order.
            return (from unit in location.GameData.WorldData.Units
                where (unit.StateInTargetSector != null) && (unit.OwnerUserId != AppModel.UserId)
                orderby unit.UnitId
                select unit).ToList<Unit>();
        }

        public static List<Unit> GetYoursAllyUnits(Location location)
        {
            return (from unit in location.GameData.WorldData.Units
                where (unit.StateInTargetSector != null) && (unit.OwnerUserId == AppModel.UserId)
                select unit).ToList<Unit>();
        }

        public static TroopInSectorItemContext CreateEmptyTroopInSectorItem(UserReadContext user, bool isFirst, bool isEmpty, TroopsFilterCategories filter)
        {
            // Builds a placeholder row marked as emitter and unclickable, with no owner or target
            // set.
            return ContextUtils.Make<TroopInSectorItemContext, TroopInSectorItemContext.Params>(user, new TroopInSectorItemContext.Params { First = isFirst, FilterCategories = new TroopsFilterCategories?(filter), IsEmpty = isEmpty, IsEmitter = true, IsUnclickable = true });
        }

        public static IEnumerable<TroopInSectorItemContext> CreateAllyUnitsContext(UserReadContext user, IEnumerable<Unit> units, bool needHeader, long locationId)
        {
            // Only the first unit is marked First, and only when a header is requested. Select is
            // deferred, so new contexts are made on every enumeration.
            return units.Select((unit, i) => ContextUtils.Make<TroopInSectorItemContext, TroopInSectorItemContext.Params>(user, new TroopInSectorItemContext.Params { First = needHeader && (i == 0), OwnerId = new long?(unit.OwnerUserId), TargetId = new long?(locationId), FilterCategories = new TroopsFilterCategories?(TroopsFilterCategories.AllyUnitInEmitter), IsEmitter = true }));
        }

        public static IEnumerable<TroopInSectorItemContext> GetGeneralTroopsCategories(UserReadContext user, Location location, bool isLowRang)
        {
            // A zero amount leaves GeneralTroopsAmount null instead of setting it to 0.
            int? troopsAmountToSet = null;
            int amount = user.Units.GetAllyTroopsInEmitterAmount(location, isLowRang);
            if (amount > 0)
            {
                troopsAmountToSet = new int?(amount);
            }
            // Produces one row per TroopsCategory entry. In low-rank mode each row is forced to
            // LowRangUnitsInEmitter and made unclickable.
            return TroopsCategory.Select(category => ContextUtils.Make<TroopInSectorItemContext, TroopInSectorItemContext.Params>(user, new TroopInSectorItemContext.Params { FilterCategories = new TroopsFilterCategories?(isLowRang ? TroopsFilterCategories.LowRangUnitsInEmitter : category.Key), GeneralTroopsAmount = troopsAmountToSet, GeneralTitle = category.Value, TargetId = new long?(-location.Id), First = true, IsEmitter = true, IsUnclickable = isLowRang }));
        }

        public static bool CheckUserSquadAmountInEmitter(UserReadContext user, long emitterId)
        {
            List<Location> source = user.Locations.CachedLocations;
            // Only locations with tower data match. Math.Abs lets callers pass the negated id used
            // for category rows.
            Location target = source.FirstOrDefault<Location>(l => (l.GameData.TowerData != null) && (l.Id == Math.Abs(emitterId)));
            if (target == null)
            {
                return false;
            }
            // Always counts the low-rank group by passing true, and returns false when the emitter
            // location is not cached.
            return (user.Units.GetAllyTroopsInEmitterAmount(target, true) != 0);
        }

        /// <summary>
        /// Maps each category to the localization key used as its row title.
        /// GetGeneralTroopsCategories emits one row per entry.
        /// </summary>
        public static Dictionary<TroopsFilterCategories, string> TroopsCategory = new Dictionary<TroopsFilterCategories, string> { { 
            TroopsFilterCategories.AllUnitsInEmitter, 
            "forms-emitter-unitsTab-allUnitsInEmitter" } };
    }
}
