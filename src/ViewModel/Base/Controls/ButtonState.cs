/*
 * Button look; the values are implicit, 0 to 2.
 */
namespace Assets.ViewModel.Base.Controls {
  public enum ButtonState {
    Regular,
    Recommended,
    Disabled
  }
}
