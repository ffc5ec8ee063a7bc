using Assets.ViewModel.Base.Controls.MainScene.Buttons;
using Assets.Views.Common;

namespace Assets.Views.Base.Controls.MainScene.Buttons
{
    /// <summary>
    /// The main scene's button bound to its own AggressivePackButtonContext.
    /// </summary>
    public class AggressivePackButtonView : BaseView<AggressivePackButtonContext>
    {
    }
}
