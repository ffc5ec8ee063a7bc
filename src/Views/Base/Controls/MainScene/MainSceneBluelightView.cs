using Assets.ViewModel.Base.Controls;
using Assets.Views.Common;

namespace Assets.Views.Base.Controls.MainScene
{
    /// <summary>
    /// The main scene's blue-light control, bound to its own MainSceneBluelightContext (it opens the reward popup).
    /// </summary>
    public class MainSceneBluelightView : BaseView<MainSceneBluelightContext>
    {
    }
}
