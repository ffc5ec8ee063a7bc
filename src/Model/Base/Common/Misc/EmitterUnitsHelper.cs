/*
 * Builds the troop list rows for the emitter screen. It filters world units stationed in a target
 * sector by whether the current AppModel user owns them, and creates TroopInSectorItemContext rows
 * through user.Make with IsEmitter set. Header rows come from the TroopsCategory dictionary, and
 * CheckUserSquadAmountInEmitter looks up a cached tower location to test for allied troops there.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Forms.CommandCenter.TroopsInSector;
using Assets.Model.Base.Gameplay.Troops;

namespace Assets.Model.Base.Common.Misc
{
    public static class EmitterUnitsHelper
    {
        /// <summary>
        /// Each entry yields one header row in GetGeneralTroopsCategories. The key is cast to the
        /// filter category and the value is used as the header title.
        /// </summary>
        public static Dictionary<int, string> TroopsCategory = new Dictionary<int, string>
        {
            {(int) TroopsFilterCategories.MeAllyTroops, "forms-emitter-unitsTab-allUnitsInEmitter"}
        };

        public static List<Unit> GetAllyUnits(Location location)
        {
            // Other players' units are sorted by UnitId. GetYoursAllyUnits below returns the
            // current user's units in source order.
            return location.GameData.WorldData.Units.Where(unit => unit.StateInTargetSector != null && unit.OwnerUserId != AppModel.UserId).OrderBy(unit => unit.UnitId).ToList();
        }

        public static List<Unit> GetYoursAllyUnits(Location location)
        {
            return location.GameData.WorldData.Units.Where(unit => unit.StateInTargetSector != null && unit.OwnerUserId == AppModel.UserId).ToList();
        }
        
        /// <summary>
        /// Builds a placeholder row with no owner or target. The row is unclickable so it cannot
        /// open a troop view.
        /// </summary>
        public static TroopInSectorItemContext CreateEmptyTroopInSectorItem(UserReadContext user, bool isFirst, bool isEmpty, TroopsFilterCategories filter)
        {
            return user.Make<TroopInSectorItemContext, TroopInSectorItemContext.Params>(new TroopInSectorItemContext.Params
            {
                First = isFirst,
                FilterCategories = filter,
                IsEmpty = isEmpty,
                IsEmitter = true,
                IsUnclickable = true
            });
        }

        /// <summary>
        /// Only the first row gets First, and only when needHeader is set. The Select is not
        /// materialized, so the contexts are created again each time the result is enumerated.
        /// </summary>
        public static IEnumerable<TroopInSectorItemContext> CreateAllyUnitsContext(UserReadContext user, IEnumerable<Unit> units, bool needHeader, long locationId)
        {
            return units.Select(
                (unit, i) => user.Make<TroopInSectorItemContext, TroopInSectorItemContext.Params>(
                    new TroopInSectorItemContext.Params
                    {
                        First = needHeader && i == 0,
                        OwnerId = unit.OwnerUserId,
                        TargetId = locationId,
                        FilterCategories = TroopsFilterCategories.AllyUnitInEmitter,
                        IsEmitter = true
                    }
                    ));
        }

        public static IEnumerable<TroopInSectorItemContext> GetGeneralTroopsCategories(UserReadContext user, Location location, bool isLowRang)
        {
            // The amount stays null when no allies are present, so the header receives null rather
            // than 0.
            int? troopsAmountToSet = null;

            int alliesInEmitterAmount = user.Units.GetAllyTroopsInEmitterAmount(location, isLowRang);

            if (alliesInEmitterAmount > 0)
                troopsAmountToSet = alliesInEmitterAmount;

            // isLowRang replaces the category's own filter with MeAndAllyNpc and makes the header
            // unclickable. TargetId is the negated location id, and CheckUserSquadAmountInEmitter
            // accepts that sign by comparing against the absolute value.
            return
                TroopsCategory.Select(
                    (category) => user.Make<TroopInSectorItemContext, TroopInSectorItemContext.Params>(
                        new TroopInSectorItemContext.Params
                        {
                            FilterCategories = isLowRang ? TroopsFilterCategories.MeAndAllyNpc : (TroopsFilterCategories)category.Key,
                            GeneralTroopsAmount = troopsAmountToSet,
                            GeneralTitle = category.Value,
                            TargetId = -location.Id,
                            First = true,
                            IsEmitter = true,
                            IsUnclickable = isLowRang
                        }
                ));
        }

        /// <summary>
        /// Returns false when no cached location with tower data has the absolute value of
        /// emitterId as its id. Otherwise it counts allied troops with the low-rank flag set and
        /// reports whether there are any.
        /// </summary>
        public static bool CheckUserSquadAmountInEmitter(UserReadContext user, long emitterId)
        {
            List<Location> cachedLocations = user.Locations.CachedLocations;
            Location emitterLocation = cachedLocations.FirstOrDefault(l => l.GameData.TowerData != null && l.Id == System.Math.Abs((long)emitterId));
            if (emitterLocation == null)
                return false;

            int alliesInEmitterAmount = user.Units.GetAllyTroopsInEmitterAmount(emitterLocation, true);

            return alliesInEmitterAmount != 0;
        }
    }
}
