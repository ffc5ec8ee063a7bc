/*
 * Troop order codes; All and None both equal -1, so they compare equal.
 */
namespace Assets.Model.Base.Gameplay.Troops {
  public enum TroopsOrderId {
    All = -1,
    None = -1,
    Attack = 1,
    Robbery = 2,
    Occupation = 3,
    Intelligence = 4,
    Reinforcement = 5,
    Bunker = 7,
    Return = 9
  }
}
