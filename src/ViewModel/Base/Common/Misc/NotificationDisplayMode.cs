/*
 * Whether a shown notification may be interrupted.
 */
namespace Assets.ViewModel.Base.Common.Misc {
  public enum NotificationDisplayMode {
    InterruptionForbidden = 0,
    InterruptionAllowed = 1,
  }

}
