/*
 * Building shop tabs; value 1 is not used.
 */
namespace Assets.Model.Base.Gameplay.Users {
  public enum ShopTab {
    RegularBuildings = 0,
    DefensiveBuildings = 2
  }
}
