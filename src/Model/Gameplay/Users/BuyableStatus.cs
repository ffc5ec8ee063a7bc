/*
 * Outcome codes of a purchase check, valued 0 to 10; CanBeBought is 0 and so also the default
 * value.
 */
namespace Assets.Model.Gameplay.Users
{
    public enum BuyableStatus
    {
        CanBeBought,
        CannotBeBought,
        NotEnoughResources,
        RequiredObjectsMissing,
        ObjectsOfSameGroupInProgress,
        ObjectsLimitReached,
        MaximumLevelReached,
        ExistingObjectsOfSameTypeShouldHaveMaxLevel,
        LowUserLevel,
        AllianceRankIsTooLow,
        Permitted
    }
}
