using Assets.ViewModel.Base.Controls.MainScene;
using Assets.Views.Common;

namespace Assets.Views.Base.Controls.MainScene
{
    /// <summary>
    /// The main scene's VIP button, bound to its own VipNavigationContext.
    /// </summary>
    public class VipNavigationView : BaseView<VipNavigationContext>
    {
    }
}
