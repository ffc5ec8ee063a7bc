using Assets.ViewModel.Base.Controls.MainScene;
using Assets.Views.Common;

namespace Assets.Views.Base.Controls.MainScene
{
    /// <summary>
    /// The main scene's bottom chat strip, bound to its own BottomChatContext.
    /// </summary>
    public class BottomChatView : BaseView<BottomChatContext>
    {
    }
}
