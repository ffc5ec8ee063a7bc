/*
 * Applies an active or inactive state to a layer and reports that state.
 */
namespace Assets.ViewModel.Base.Common.Navigation {
  public interface ILayerStateHandler {
    void ApplyLayerState(bool state);
    bool Active { get; }
  }
}
