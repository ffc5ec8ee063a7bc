/*
 * Three-state setting where 0 is Undefined and Disabled is 1.
 */
namespace Assets.Model.Base.Gameplay.Users {
  public enum SettingState {
    Undefined = 0,
    Disabled = 1,
    Enabled = 2
  }
}
