/*
 * Receives a layer on/off state and reports whether it is active.
 */
namespace Assets.ViewModel.Common.Navigation
{
    public interface ILayerStateHandler
    {
        void ApplyLayerState(bool state);

        bool Active { get; }
    }
}
