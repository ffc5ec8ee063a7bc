/*
 * Lists the pack kinds in declaration order; with no explicit values they are numbered from 0, so
 * UpgradeBuilding is 0 and DefenseForceField is 6.
 */
namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    /// <summary>
    /// Kind of black market pack.
    /// </summary>
    public enum BlackMarketPackType
    {
        UpgradeBuilding,
        UpgradeTechnology1,
        UpgradeTechnology2,
        TechnologyWithDrawingUpgradeByResource,
        TechnologyWithDrawingUpgradeWithoutResource,
        UpgradeUnitsTrainingTime,
        DefenseForceField
    }
}
