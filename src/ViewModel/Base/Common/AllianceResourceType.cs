/*
 * Alliance resource kinds: cash (0) and tech points (1).
 */
namespace Assets.ViewModel.Base.Common {
  public enum AllianceResourceType {
    Cash = 0,
    TechPoints = 1
  }
}
