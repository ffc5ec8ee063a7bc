/*
 * A view over GooglePlayGamesContext that adds no members of its own.
 */
using Assets.ViewModel.Base.Controls;
using Assets.Views.Base.Common;
using Assets.Views.Common;

namespace Assets.Views.Base.Controls
{
	public class GooglePlayGamesView : BaseView<GooglePlayGamesContext>
	{
	}
}
