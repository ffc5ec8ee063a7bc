/*
 * A form that can be opened with an untyped state, disabled or closed.
 */
namespace Assets.ViewModel.Base.Common.Navigation {
  public interface IForm: IFormState {
    void Open(object state);
    void Disable();
    void Close();
  }
}
