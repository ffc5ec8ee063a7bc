/*
 * Read-only form state: type, whether the form is open, and the current context state.
 */
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Base.Common.Navigation {
  public interface IFormState {
    FormType Type { get; }
    bool IsOpened { get; }
    object CurrentContextState { get; }
  }
}
