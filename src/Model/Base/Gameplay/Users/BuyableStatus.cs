/*
 * Why an item can or cannot be bought; only CanBeBought is explicit at 0, and the rest number 1 to
 * 9 in declaration order.
 */
#region using

#endregion

namespace Assets.Model.Base.Gameplay.Users {
  public enum BuyableStatus {
    CanBeBought = 0,
    CannotBeBought,
    NotEnoughResources,
    RequiredObjectsMissing,
    ObjectsOfSameGroupInProgress,
    ObjectsLimitReached,
    MaximumLevelReached,
    ExistingObjectsOfSameTypeShouldHaveMaxLevel,
    LowUserLevel,
    AllianceRankIsTooLow
  }
}
