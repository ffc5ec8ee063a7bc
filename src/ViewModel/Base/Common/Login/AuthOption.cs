/*
 * Login mode options, numbered 0 to 5 without gaps.
 */
namespace Assets.ViewModel.Base.Common.Login {
  public enum AuthOption {
    Default = 0,
    ClearLogin = 1,
    InteractionRequired = 2,
    ForceLogin = 3,
    Support = 4,
    AllowLoginWithState = 5
  }
}
