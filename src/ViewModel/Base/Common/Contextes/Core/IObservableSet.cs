/*
 * A set that can be cleared and can enable or disable its children.
 */
namespace Assets.ViewModel.Base.Common.Contextes.Core {
  public interface IObservableSet {
    void Clear();
    void EnableChildren();

    void DisableChildren();
  }
}
