/*
 * Resource ids with Undefined at -1; ConstructionItems takes implicit 7.
 */
namespace Assets.Model.Gameplay.Common
{
    public enum ResourceTypeId
    {
        Undefined = -1,
        Money = 0,
        Uranium = 1,
        Titanite = 2,
        GoldMoney = 3,
        Biochips = 4,
        Artifacts = 5,
        BlackCrystals = 6,
        ConstructionItems
    }
}
