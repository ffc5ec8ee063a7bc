/*
 * A listener that tests layer membership and binds or unbinds itself.
 */
using Assets.ViewModel.Common.Navigation;
namespace Assets.ViewModel.Base.Common.Navigation {
  public interface ILayerStateListener {
    bool IsOnLayer(LayerId layerId);

    void Bind();

    void Unbind();
  }
}
