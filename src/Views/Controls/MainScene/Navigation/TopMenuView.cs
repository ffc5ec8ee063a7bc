using Assets.ViewModel.Controls.MainScene;
using Assets.Views.Common;

namespace Assets.Views.Controls.MainScene.Navigation
{
	/// <summary>
	/// Вьюшка верхнего меню на глоб. карте и на секторе игровой сцены (приложения)
	/// </summary>
	public class TopMenuView : BaseView<TopMenuContext>
	{
	}
}
