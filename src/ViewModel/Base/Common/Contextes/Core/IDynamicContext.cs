/*
 * A context that records the bindings that depend on it.
 */
namespace Assets.ViewModel.Base.Common.Contextes.Core {
  public interface IDynamicContext {
    void AddBindingDependency(IBinding binding);
  }
}
