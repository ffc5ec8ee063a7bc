/*
 * Ties the base view to a main navigation context and adds nothing of its own.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.Views.Base.Common;
using Assets.Views.Common;

namespace Assets.Views.Base.Controls.MainScene.Navigation
{
    public class MainNavigationView : BaseView<MainNavigationContext>
    {
    }
}
