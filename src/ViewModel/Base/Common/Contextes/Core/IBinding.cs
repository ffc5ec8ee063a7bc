/*
 * A binding that can reset or update its context.
 */
namespace Assets.ViewModel.Base.Common.Contextes.Core {
  public interface IBinding {
    void ResetContext();
    void UpdateContext();
  }
}
