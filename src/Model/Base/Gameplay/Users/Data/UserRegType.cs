/*
 * Registration kind of a user; 0 means Unknown.
 */
namespace Assets.Model.Base.Gameplay.Users.Data {
  public enum UserRegType {
    Unknown = 0,
    StartNow = 1
  }
}
