/*
 * War statistic kinds start at 1, so the default value 0 has no name.
 */
namespace Assets.Model.Gameplay.Alliances.Data
{
    public enum WarStatisticsType
    {
        EnemyRaid = 1,
        EnemyOccupation = 2,
        RaidedResources = 3,
        UnitsDestroyed = 4,
        OffenceDestroyed = 5,
        DeffenceDestroyed = 6,
        ReconUnitsDestroyed = 7,
        EmittersDestroyed = 8,
        /// <summary>
        /// Level n maps to 8 + n, giving 9 to 13 for levels 1 to 5. The numbering then skips 14, so
        /// the mine counters take 15 to 17.
        /// </summary>
        EmittersDestroyedLevel1 = 9,
        EmittersDestroyedLevel2 = 10,
        EmittersDestroyedLevel3 = 11,
        EmittersDestroyedLevel4 = 12,
        EmittersDestroyedLevel5 = 13,
        MinesResourcesCollected = 15,
        MinesBiochipsCollected = 16,
        MinesGoldMoneyCollected = 17
    }
}
