/*
 * Binds a view to GooglePlayGamesContext through BaseView, adding no behaviour.
 */
namespace Assets.Views.NGUI.Controls
{
	#region Usings

	using Assets.ViewModel.Base.Controls;
	using Assets.Views.Base.Common;
	using Assets.Views.Common;

	#endregion

	public class GooglePlayGamesView : BaseView<GooglePlayGamesContext>
	{
	}
}
