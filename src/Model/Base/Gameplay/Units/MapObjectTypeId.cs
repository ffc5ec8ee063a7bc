/*
 * Map object kind: user or location, or raid location.
 */
namespace Assets.Model.Base.Gameplay.Units {
  public enum MapObjectTypeId {
    UserOrLocation = 0,
    RaidLocation = 1
  }
}
