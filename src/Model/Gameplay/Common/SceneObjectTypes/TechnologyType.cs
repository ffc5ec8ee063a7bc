namespace Assets.Model.Gameplay.Common.SceneObjectTypes
{
    /// <summary>
    /// Ids of the later technologies whose info the technology screen shows by kind.
    /// </summary>
    public enum TechnologyType
    {
        // The numbers are this build's choice (no copy holds them), in a range no other id uses.
        Warehouse = 1500,
        OreSynthesis = 1501,
        OreEnrichment = 1502,
        UnitCaravansCapacity = 1503,
        UnitCaravansSpeed = 1504,
        UnitCaravansStorage = 1505,
        UnitCaravansStorageRate = 1506,
        DynamicMinesMiningSpeed = 1507,
        QuestRewardsOre = 1508,
        QuestRewardsBonusItems = 1509,
        UnitArtificerEnergySpeed = 1510,
        UnitSapperPowderSpeed = 1511,
        ImprovedUnitArtificerEnergySpeed = 1512,
        ImprovedUnitSapperPowderSpeed = 1513,
        UnitArtificerDurabilitySpeed = 1514,
        UnitSapperDustSpeed = 1515,
        ImprovedUnitArtificerDurabilitySpeed = 1516,
        ImprovedUnitSapperDustSpeed = 1517,
        UnitBuilders = 1518
    }
}
