namespace Assets.Model.Gameplay.Troops
{
    public enum TroopsTypeId
    {
        Invalid = -1,
        Unknown = 0,
        /// <summary>
        /// Values start at 1 and most ids are implicit, so reordering or inserting a member here
        /// renumbers everything after it.
        /// </summary>
        InfantryUnit1 = 1, InfantryUnit2, InfantryUnit3, InfantryUnit4,
        ArmoredUnit1, ArmoredUnit2, ArmoredUnit3, ArmoredUnit4,
        ArtilleryUnit1, ArtilleryUnit2, ArtilleryUnit3, ArtilleryUnit4,
        AirUnit1, AirUnit2, AirUnit3, AirUnit4,
        InfantryUnit1Gold, InfantryUnit2Gold, InfantryUnit3Gold, InfantryUnit4Gold,
        ArmoredUnit1Gold, ArmoredUnit2Gold, ArmoredUnit3Gold, ArmoredUnit4Gold,
        ArtilleryUnit1Gold, ArtilleryUnit2Gold, ArtilleryUnit3Gold, ArtilleryUnit4Gold,
        AirUnit1Gold, AirUnit2Gold, AirUnit3Gold, AirUnit4Gold,
        CyborgUnit1, RobotUnit1, RobotUnit2, RobotUnit3,
        DefensiveInfantryUnit1, DefensiveInfantryUnit2, DefensiveInfantryUnit3, DefensiveInfantryUnit4,
        DefensiveInfantryUnit1Gold, DefensiveInfantryUnit2Gold, DefensiveInfantryUnit3Gold, DefensiveInfantryUnit4Gold,
        SpecialForcesInfantryUnit1, SpecialForcesInfantryUnit2, SpecialForcesInfantryUnit3, SpecialForcesInfantryUnit4,
        SpecialForcesInfantryUnit1Gold, SpecialForcesInfantryUnit2Gold,SpecialForcesInfantryUnit3Gold, SpecialForcesInfantryUnit4Gold,
        TowerGuard1, TowerGuard2, TowerGuard3, TowerGuard4, TowerGuard5, TowerGuard6,
        IncubatorUnit1, IncubatorUnit1Gold, IncubatorUnit1Mutant, IncubatorUnit2, IncubatorUnit2Gold,
        InfantryUnit1Mutant, InfantryUnit2Mutant, InfantryUnit3Mutant, InfantryUnit4Mutant,
        ArmoredUnit1Mutant, ArmoredUnit2Mutant, ArmoredUnit3Mutant, ArmoredUnit4Mutant,
        ArtilleryUnit1Mutant, ArtilleryUnit2Mutant, ArtilleryUnit3Mutant, ArtilleryUnit4Mutant,
        AirUnit1Mutant, AirUnit2Mutant, AirUnit3Mutant, AirUnit4Mutant,
        DefensiveInfantryUnit1Mutant, DefensiveInfantryUnit2Mutant, DefensiveInfantryUnit3Mutant, DefensiveInfantryUnit4Mutant,
        SpecialForcesInfantryUnit1Mutant, SpecialForcesInfantryUnit2Mutant, SpecialForcesInfantryUnit3Mutant, SpecialForcesInfantryUnit4Mutant,
        RobotUnit21, RobotUnit22, RobotUnit23,
        /// <summary>
        /// StrategyUnit1..8 follow on from RobotUnit23; only StrategyUnit9 is pinned to 9005, so
        /// inserting a member above it shifts StrategyUnit1..8.
        /// </summary>
        StrategyUnit1, StrategyUnit2, StrategyUnit3, StrategyUnit4, StrategyUnit5, StrategyUnit6, StrategyUnit7, StrategyUnit8, StrategyUnit9 = 9005,
        /// <summary>
        /// IncubatorUnit2Mutant is pinned to 99 instead of following the implicit sequence; moving
        /// it changes its numeric id.
        /// </summary>
        IncubatorUnit2Mutant = 99,
        /// <summary>
        /// Restarts at 9000, so IncubatorUnit3 through IncubatorUnit4Gold take 9000 to 9004, just
        /// below StrategyUnit9 at 9005.
        /// </summary>
        IncubatorUnit3 = 9000, IncubatorUnit3Gold, IncubatorUnit3Mutant,
        IncubatorUnit4, IncubatorUnit4Gold,
        /// <summary>
        /// Explicit 9006 restarts the sequence after StrategyUnit9; the members after it take 9007
        /// onward up to SectorMissileStrong.
        /// </summary>
        RobotExtractorRig = 9006, RobotUnitGunTurrets1, RobotUnitGunTurrets2, RobotUnitGunTurrets3, RobotUnitGunTurrets4,
        RobotUnitMissileTurrets1, RobotUnitMissileTurrets2, RobotUnitMissileTurrets3, RobotUnitMissileTurrets4, RepairingRobot,
        RobotUnitGunTurrets5, RobotUnitMissileTurrets5,
        RedUnit1, RedUnit2, RedUnit3, RedUnit4, RedUnit5, RedUnit6,
        EarlyIncubatorUnit1, EarlyIncubatorUnit2, EarlyIncubatorUnit3, EarlyIncubatorUnit4,
        EarlyIncubatorUnit1Gold, EarlyIncubatorUnit2Gold, EarlyIncubatorUnit3Gold, EarlyIncubatorUnit4Gold,
        SpecialForcesInfantryUnit5, SectorMissile, SectorMissileStrong,
        /// <summary>
        /// Pinned at 9037 so that it continues directly after SectorMissileStrong; adding members
        /// before it would collide with this value.
        /// </summary>
        RobotUnitGunTurrets6 = 9037, RobotUnitMissileTurrets6,
        StrategicianUnitSeediteNenitol,
        StrategicianUnitRawStone
    }
}
