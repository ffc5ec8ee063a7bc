using Assets.ViewModel.Base.Controls;
using Assets.Views.Common;

namespace Assets.Views.Base.Controls.MainScene
{
    /// <summary>
    /// The main scene's special-offer button, bound to its own MainSceneOffersContext.
    /// </summary>
    public class MainSceneOffersView : BaseView<MainSceneOffersContext>
    {
    }
}
