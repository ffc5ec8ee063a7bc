/*
 * Boost types with None at -1. Declaration order is not numeric order: InstantTroopsQueue is 6 and
 * InstantSkill is 13, yet both are listed among the instant boosts before the resource boosts at 3
 * to 5.
 */
namespace Assets.Model.Gameplay.Common
{
    public enum BoostTypeId
    {
        None = -1,
        InstantBuilding = 0,
        InstantTechnology = 1,
        InstantTroopsOrder = 2,
        InstantTroopsQueue = 6,
        InstantSkill = 13,
        ResourcesTitanite = 3,
        ResourcesUranium = 4,
        ResourcesMoney = 5,
        ResourcesConsumptionTitanite = 7,
        ResourcesConsumptionUranium = 8,
        ResourcesConsumptionMoney = 9,
        DailyQuest = 10,
        /// <summary>
        /// Members without an explicit value continue from DailyQuest's 10: InstantDragonAbility is
        /// 11 and InstantInventoryItem is 12.
        /// </summary>
        InstantDragonAbility,
        InstantInventoryItem,
        InstantTroopsQueueAvailable,
        Upgrade,
        Powder
    }
}
