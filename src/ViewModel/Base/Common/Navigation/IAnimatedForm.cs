/*
 * A form that may animate, with a settable opening or closing state.
 */
using Assets.ViewModel.Common.Navigation;
namespace Assets.ViewModel.Base.Common.Navigation {
  public interface IAnimatedForm: IFormState, IForm {
    bool UseAnimation { get; }
    FormAnimationStates AnimatingState { get; set; }
  }
}
