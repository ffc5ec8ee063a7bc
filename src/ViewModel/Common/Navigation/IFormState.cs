/*
 * Read-only view of a form: its type, a page flag, an open flag and its root context state.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel;
namespace Assets.ViewModel.Common.Navigation
{
    public interface IFormState
    {
        FormType Type { get; }

        bool IsPage { get; }

        bool IsOpened { get; }

        object GetRootContextState();
    }
}
