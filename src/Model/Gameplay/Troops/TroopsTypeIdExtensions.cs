/*
 * Classifies troop type ids and converts between the regular, gold and mutant variants of a unit.
 * The static constructor fills two sets and three lookup maps once, before any method runs, and
 * the Add helper registers each family so that every member points at the chosen variant. The To
 * methods read those maps, and IsRegular, IsGold and IsMutant test whether a type converts to
 * itself. The remaining tests compare against fixed ids or enum ranges.
 */
using System;
using System.Collections.Generic;

namespace Assets.Model.Gameplay.Troops
{
    public static class TroopsTypeIdExtensions
    {
        /// <summary>
        /// Holds every declared enum value, so defined ids can be told apart from arbitrary numbers
        /// cast to the enum.
        /// </summary>
        private static readonly HashSet<TroopsTypeId> TroopsTypeIds;
        private static readonly Dictionary<TroopsTypeId, TroopsTypeId> ToRegularMap;
        private static readonly Dictionary<TroopsTypeId, TroopsTypeId> ToGoldMap;
        private static readonly Dictionary<TroopsTypeId, TroopsTypeId> ToMutantMap;
        private static readonly HashSet<TroopsTypeId> RobotTypeIds;

        /// <summary>
        /// Runs once before first use; a key registered twice makes Dictionary.Add throw here, and
        /// the class then cannot be used at all.
        /// </summary>
        static TroopsTypeIdExtensions()
        {
            TroopsTypeIds = new HashSet<TroopsTypeId>((TroopsTypeId[]) Enum.GetValues(typeof (TroopsTypeId)));
            // Robot ids are listed by hand, so a robot type missing from this list gives false
            // from IsRobot.
            RobotTypeIds = new HashSet<TroopsTypeId>
            {
                TroopsTypeId.RobotUnit1,
                TroopsTypeId.RobotUnit2,
                TroopsTypeId.RobotUnit3,

                TroopsTypeId.RobotUnit21,
                TroopsTypeId.RobotUnit22,
                TroopsTypeId.RobotUnit23,

                TroopsTypeId.RobotExtractorRig,

                TroopsTypeId.RobotUnitGunTurrets1,
                TroopsTypeId.RobotUnitGunTurrets2,
                TroopsTypeId.RobotUnitGunTurrets3,
                TroopsTypeId.RobotUnitGunTurrets4,
                TroopsTypeId.RobotUnitGunTurrets5,
                TroopsTypeId.RobotUnitGunTurrets6,

                TroopsTypeId.RobotUnitMissileTurrets1,
                TroopsTypeId.RobotUnitMissileTurrets2,
                TroopsTypeId.RobotUnitMissileTurrets3,
                TroopsTypeId.RobotUnitMissileTurrets4,
                TroopsTypeId.RobotUnitMissileTurrets5,
                TroopsTypeId.RobotUnitMissileTurrets6,
            };


            // The maps must exist before the Add calls below, which write into all three.
            ToRegularMap = new Dictionary<TroopsTypeId, TroopsTypeId>();
            ToGoldMap = new Dictionary<TroopsTypeId, TroopsTypeId>();
            ToMutantMap = new Dictionary<TroopsTypeId, TroopsTypeId>();
            Add(TroopsTypeId.InfantryUnit1, TroopsTypeId.InfantryUnit1Gold, TroopsTypeId.InfantryUnit1Mutant);
            Add(TroopsTypeId.InfantryUnit2, TroopsTypeId.InfantryUnit2Gold, TroopsTypeId.InfantryUnit2Mutant);
            Add(TroopsTypeId.InfantryUnit3, TroopsTypeId.InfantryUnit3Gold, TroopsTypeId.InfantryUnit3Mutant);
            Add(TroopsTypeId.InfantryUnit4, TroopsTypeId.InfantryUnit4Gold, TroopsTypeId.InfantryUnit4Mutant);
            Add(TroopsTypeId.ArmoredUnit1, TroopsTypeId.ArmoredUnit1Gold, TroopsTypeId.ArmoredUnit1Mutant);
            Add(TroopsTypeId.ArmoredUnit2, TroopsTypeId.ArmoredUnit2Gold, TroopsTypeId.ArmoredUnit2Mutant);
            Add(TroopsTypeId.ArmoredUnit3, TroopsTypeId.ArmoredUnit3Gold, TroopsTypeId.ArmoredUnit3Mutant);
            Add(TroopsTypeId.ArmoredUnit4, TroopsTypeId.ArmoredUnit4Gold, TroopsTypeId.ArmoredUnit4Mutant);
            Add(TroopsTypeId.ArtilleryUnit1, TroopsTypeId.ArtilleryUnit1Gold, TroopsTypeId.ArtilleryUnit1Mutant);
            Add(TroopsTypeId.ArtilleryUnit2, TroopsTypeId.ArtilleryUnit2Gold, TroopsTypeId.ArtilleryUnit2Mutant);
            Add(TroopsTypeId.ArtilleryUnit3, TroopsTypeId.ArtilleryUnit3Gold, TroopsTypeId.ArtilleryUnit3Mutant);
            Add(TroopsTypeId.ArtilleryUnit4, TroopsTypeId.ArtilleryUnit4Gold, TroopsTypeId.ArtilleryUnit4Mutant);
            Add(TroopsTypeId.AirUnit1, TroopsTypeId.AirUnit1Gold, TroopsTypeId.AirUnit1Mutant);
            Add(TroopsTypeId.AirUnit2, TroopsTypeId.AirUnit2Gold, TroopsTypeId.AirUnit2Mutant);
            Add(TroopsTypeId.AirUnit3, TroopsTypeId.AirUnit3Gold, TroopsTypeId.AirUnit3Mutant);
            Add(TroopsTypeId.AirUnit4, TroopsTypeId.AirUnit4Gold, TroopsTypeId.AirUnit4Mutant);
            Add(TroopsTypeId.DefensiveInfantryUnit1, TroopsTypeId.DefensiveInfantryUnit1Gold,
                TroopsTypeId.DefensiveInfantryUnit1Mutant);
            Add(TroopsTypeId.DefensiveInfantryUnit2, TroopsTypeId.DefensiveInfantryUnit2Gold,
                TroopsTypeId.DefensiveInfantryUnit2Mutant);
            Add(TroopsTypeId.DefensiveInfantryUnit3, TroopsTypeId.DefensiveInfantryUnit3Gold,
                TroopsTypeId.DefensiveInfantryUnit3Mutant);
            Add(TroopsTypeId.DefensiveInfantryUnit4, TroopsTypeId.DefensiveInfantryUnit4Gold,
                TroopsTypeId.DefensiveInfantryUnit4Mutant);
            Add(TroopsTypeId.SpecialForcesInfantryUnit1, TroopsTypeId.SpecialForcesInfantryUnit1Gold,
                TroopsTypeId.SpecialForcesInfantryUnit1Mutant);
            Add(TroopsTypeId.SpecialForcesInfantryUnit2, TroopsTypeId.SpecialForcesInfantryUnit2Gold,
                TroopsTypeId.SpecialForcesInfantryUnit2Mutant);
            Add(TroopsTypeId.SpecialForcesInfantryUnit3, TroopsTypeId.SpecialForcesInfantryUnit3Gold,
                TroopsTypeId.SpecialForcesInfantryUnit3Mutant);
            Add(TroopsTypeId.SpecialForcesInfantryUnit4, TroopsTypeId.SpecialForcesInfantryUnit4Gold,
                TroopsTypeId.SpecialForcesInfantryUnit4Mutant);

            Add(TroopsTypeId.IncubatorUnit1, TroopsTypeId.IncubatorUnit1Gold, TroopsTypeId.IncubatorUnit1Mutant);
            Add(TroopsTypeId.IncubatorUnit2, TroopsTypeId.IncubatorUnit2Gold, TroopsTypeId.IncubatorUnit2Mutant);
            Add(TroopsTypeId.IncubatorUnit3, TroopsTypeId.IncubatorUnit3Gold, TroopsTypeId.IncubatorUnit3Mutant);
            // Passing Unknown means the family has no mutant, so ToMutant returns Invalid for
            // IncubatorUnit4 and its gold form, as for the early incubator families below.
            Add(TroopsTypeId.IncubatorUnit4, TroopsTypeId.IncubatorUnit4Gold, TroopsTypeId.Unknown);

            Add(TroopsTypeId.EarlyIncubatorUnit1, TroopsTypeId.EarlyIncubatorUnit1Gold, TroopsTypeId.Unknown);
            Add(TroopsTypeId.EarlyIncubatorUnit2, TroopsTypeId.EarlyIncubatorUnit2Gold, TroopsTypeId.Unknown);
            Add(TroopsTypeId.EarlyIncubatorUnit3, TroopsTypeId.EarlyIncubatorUnit3Gold, TroopsTypeId.Unknown);
            Add(TroopsTypeId.EarlyIncubatorUnit4, TroopsTypeId.EarlyIncubatorUnit4Gold, TroopsTypeId.Unknown);
        }

        /// <summary>
        /// True only for declared enum members; a number cast to TroopsTypeId that names no member
        /// gives false.
        /// </summary>
        public static bool IsValid(this TroopsTypeId typeId)
        {
            return TroopsTypeIds.Contains(typeId);
        }

        /// <summary>
        /// Takes a raw int and casts it, so any number outside the robot list gives false.
        /// </summary>
        public static bool IsRobot(int typeId)
        {
            return RobotTypeIds.Contains((TroopsTypeId) typeId);
        }

        /// <summary>
        /// Family members map to the regular id, e.g. ArmoredUnit2Gold gives ArmoredUnit2; types
        /// outside every family come back unchanged.
        /// </summary>
        public static TroopsTypeId ToRegular(this TroopsTypeId typeId)
        {
            TroopsTypeId regular;
            return ToRegularMap.TryGetValue(typeId, out regular) ? regular : typeId;
        }

        /// <summary>
        /// Unlike ToRegular, a type outside every family yields Invalid rather than itself.
        /// </summary>
        public static TroopsTypeId ToGold(this TroopsTypeId typeId)
        {
            TroopsTypeId gold;
            return ToGoldMap.TryGetValue(typeId, out gold) ? gold : TroopsTypeId.Invalid;
        }

        /// <summary>
        /// Yields Invalid both for types outside every family and for families registered without a
        /// mutant, such as EarlyIncubatorUnit1.
        /// </summary>
        public static TroopsTypeId ToMutant(this TroopsTypeId typeId)
        {
            TroopsTypeId mutant;
            return ToMutantMap.TryGetValue(typeId, out mutant) ? mutant : TroopsTypeId.Invalid;
        }

        /// <summary>
        /// Depends on enum declaration order: every id from StrategicianUnitRawStone to
        /// StrategicianUnitSeediteNenitol inclusive counts, plus StrategyUnit9 on its own.
        /// </summary>
        public static bool IsStrategyUnit(this TroopsTypeId typeId)
        {
            return typeId >= TroopsTypeId.StrategicianUnitRawStone &&
                   typeId <= TroopsTypeId.StrategicianUnitSeediteNenitol ||
                   typeId == TroopsTypeId.StrategyUnit9;
        }

        public static bool IsMissileUnit(this TroopsTypeId typeId)
        {
            return typeId == TroopsTypeId.SectorMissile || typeId == TroopsTypeId.SectorMissileStrong;
        }

        /// <summary>
        /// True for a family's mutant member, e.g. ArmoredUnit2Mutant, because Add maps it to
        /// itself.
        /// </summary>
        public static bool IsMutant(this TroopsTypeId typeId)
        {
            TroopsTypeId type = ToMutant(typeId);
            return type == typeId;
        }

        /// <summary>
        /// Inclusive range, so every id whose value lies between RedUnit1 and RedUnit6 counts as
        /// red.
        /// </summary>
        public static bool IsRed(this TroopsTypeId typeId)
        {
            return typeId >= TroopsTypeId.RedUnit1 && typeId <= TroopsTypeId.RedUnit6;
        }

        /// <summary>
        /// Because ToRegular returns unmapped types unchanged, any type outside every family, such
        /// as a robot, also counts as regular.
        /// </summary>
        public static bool IsRegular(this TroopsTypeId typeId)
        {
            TroopsTypeId type = ToRegular(typeId);
            return type == typeId;
        }

        /// <summary>
        /// True for a family's gold member; its regular and mutant members convert to a different
        /// id and give false.
        /// </summary>
        public static bool IsGold(this TroopsTypeId typeId)
        {
            TroopsTypeId type = ToGold(typeId);
            return type == typeId;
        }

        /// <summary>
        /// Registers one family in all three maps; the regular and gold ids are always recorded,
        /// the mutant only when one is given.
        /// </summary>
        private static void Add(TroopsTypeId regularType, TroopsTypeId goldType, TroopsTypeId mutantType)
        {
            // Any id not above Unknown in enum order counts as no mutant; the constructor passes
            // Unknown for that.
            bool hasMutant = mutantType > TroopsTypeId.Unknown;

            // Each member, the regular id included, maps to the regular id, so a second ToRegular
            // leaves the result as it is.
            ToRegularMap.Add(regularType, regularType);
            ToRegularMap.Add(goldType, regularType);
            if (hasMutant) {
                ToRegularMap.Add(mutantType, regularType);
            }

            ToGoldMap.Add(goldType, goldType);
            ToGoldMap.Add(regularType, goldType);
            if (hasMutant) {
                ToGoldMap.Add(mutantType, goldType);
            }

            // Without a mutant, none of the family's ids enters ToMutantMap, which is why ToMutant
            // returns Invalid for them.
            if (hasMutant) {
                ToMutantMap.Add(mutantType, mutantType);
                ToMutantMap.Add(regularType, mutantType);
                ToMutantMap.Add(goldType, mutantType);
            }
        }
    }
}
