/*
 * Computes the battle totals (attack, defense, intelligence and troop count) shown for a group of
 * troops. Three Set overloads accept units, filter settings or a troop count map. The first two
 * reduce their input to a count map and pass it to the third. The third converts the map, asks
 * TroopsParametersHelper for the parameters, rounds them and writes the properties. A null unit
 * list returns early and leaves the previous values in place.
 */
#region Using directives

using System;
using System.Collections.Generic;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.Model.Common.Misc;

#endregion

namespace Assets.ViewModel.Base.Forms.TroopsInfo
{
    public class TroopsInfoParametersContext : SimpleContext
    {
        public readonly LongProperty Attack = new LongProperty();

        public readonly LongProperty Defense = new LongProperty();

        public readonly LongProperty Intelligence = new LongProperty();

        public readonly StringProperty Title = new StringProperty();

        public readonly LongProperty TroopsAmount = new LongProperty();

        /// <summary>
        /// Turns units into troops and passes their counts by type. A null troop result is passed
        /// on as a null map.
        /// </summary>
        public void Set(UserReadContext user, IEnumerable<Unit> units, TroopsFilterCategories troopsPlaceType, TroopsOwnerType ownerType)
        {
            if (units == null)
            {
                return;
            }
            var troops = TroopsHelper.UnitsToTroops(units);
            Set(user, troops == null ? null : troops.CountByType, troopsPlaceType, ownerType);
        }

        /// <summary>
        /// Lets TroopsFilterHelper pick the troops matching the place category and settings before
        /// computing totals.
        /// </summary>
        public void Set(UserReadContext user, TroopsFilterCategories troopsPlaceType,
                        TroopsFilterHelper.FilterSettings filterSettings, TroopsOwnerType ownerType)
        {
            var filteredTroops = TroopsFilterHelper.GetFilteredTroops(user, troopsPlaceType, filterSettings);
            Set(user, filteredTroops, troopsPlaceType, ownerType);
        }

        /// <summary>
        /// The rounding is away from zero, so 12.5 becomes 13 and -2.5 becomes -3, before the cast
        /// to long. The count comes from the raw map, not from the converted list.
        /// </summary>
        public void Set(UserReadContext user, Dictionary<int, long> troops, TroopsFilterCategories troopsPlaceType, TroopsOwnerType ownerType)
        {
            var convertedTroops = TroopsFilterHelper.ConvertTroopsList(troops, null, false);
            double attack;
            double defense;
            double intelligence;

            TroopsParametersHelper.GetBattleParameters(user, convertedTroops, ownerType, troopsPlaceType, out attack, out defense, out intelligence);
            Attack.Set((long)Math.Round(attack, MidpointRounding.AwayFromZero));
            Defense.Set((long)Math.Round(defense, MidpointRounding.AwayFromZero));
            Intelligence.Set((long)Math.Round(intelligence, MidpointRounding.AwayFromZero));

            var totalWsTroopsListCount = TroopsParametersHelper.GetTotalTroopsAmount(troops);
            TroopsAmount.Set(totalWsTroopsListCount);
        }

        /// <summary>
        /// Maps each listed category to a localized title key; any other category returns an empty
        /// string.
        /// </summary>
        private static string GetBattleParametersTitle(TroopsFilterCategories troopsPlaceType)
        {
            switch (troopsPlaceType)
            {
                case TroopsFilterCategories.ThisUserAll:
                    return Localizer.Instance.Localize("forms-troopsInfo-unitsInSector");
                case TroopsFilterCategories.ThisUserInBunker:
                    return Localizer.Instance.Localize("forms-troopsInfo-unitsInCatacombs");
                case TroopsFilterCategories.ThisUserInOtherSector:
                    return Localizer.Instance.Localize("forms-troopsInfo-thisUserUnitsOutsideSector");
                case TroopsFilterCategories.AllyUnitsAll:
                    return Localizer.Instance.Localize("forms-troopsInfo-allAllyUnits");
                case TroopsFilterCategories.AllyUnit:
                    return Localizer.Instance.Localize("forms-troopsInfo-allyUnit");
                case TroopsFilterCategories.AllUnitsInEmitter:
                    return Localizer.Instance.Localize("forms-emitter-unitsTab-allUnits");
                case TroopsFilterCategories.AllyUnitInEmitter:
                    return Localizer.Instance.Localize("forms-emitterInfo-garrisonTab-allyTroops");
                case TroopsFilterCategories.Moving:
                    return Localizer.Instance.Localize("forms-troopsInfo-troops");
                default:
                    return string.Empty;
            }
        }
    }
}
