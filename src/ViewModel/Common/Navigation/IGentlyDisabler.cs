/*
 * Component that can be gently disabled or enabled, exposing the current flag.
 */
namespace Assets.ViewModel.Common.Navigation
{
    public interface IGentlyDisabler
    {
        bool GentlyDisabled { get; }

        void EnableGently();

        void DisableGently();
    }
}
