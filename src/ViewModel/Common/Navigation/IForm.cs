/*
 * Form state that can also be opened with a method and a state object, and closed.
 */
namespace Assets.ViewModel.Common.Navigation
{
    public interface IForm : IFormState
    {
        void Open(FormOpenMethod method, object state);

        void Close(FormOpenMethod method);
    }
}
