using Assets.ViewModel.Controls.MainScene;
using Assets.Views.Common;

namespace Assets.Views.Controls.MainScene.Navigation
{
    /// <summary>
    /// Вьюшка нижнего меню на глоб. карте и на секторе игровой сцены (приложения)
    /// </summary>
    public class BottomMenuView : BaseView<BottomMenuContext>
    {
    }
}
