/*
 * Troop filter categories, valued 0 to 13 in declared order.
 */
namespace Assets.Model.Gameplay.Troops
{
    public enum TroopsFilterCategories
    {
        AllFriendly,
        ThisUserAll,
        AllyUnitsAll,
        AllyUnit,
        ThisUserInBunker,
        ThisUserInOtherSector,
        Moving,
        AllUnitsInEmitter,
        AllyUnitInEmitter,
        /// <summary>
        /// The explicit 9 matches the implicit count, so AlienTroops, AllUnitsInAllianceCity and
        /// AllyUnitInAllianceCity are 9, 10 and 11.
        /// </summary>
        AlienTroops = 9,
        AllUnitsInAllianceCity = 10,
        AllyUnitInAllianceCity = 11,
        /// <summary>
        /// None is 12, not 0, and LowRangUnitsInEmitter is 13; the default value is AllFriendly.
        /// </summary>
        None,
        LowRangUnitsInEmitter,

        // Names the later garrison lists use for the categories above.
        EmitterGarrisonYoursAllyTroopFilter = AllyUnitInEmitter,
        EmitterGarrisonYoursTroopFilter = AllUnitsInEmitter,
        AllianceCityGarrisonOwnersTroopFilter = AllyUnitInAllianceCity,
        AllianceCityGarrisonYoursTroopFilter = AllUnitsInAllianceCity
    }
}
