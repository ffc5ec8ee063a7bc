using Assets.ViewModel.Common.Contextes;

namespace Assets.ViewModel.Base.Controls.MainScene
{
	/// <summary>
	/// Context of the main scene's navigation view; the view binds nothing beyond what every
	/// context gives.
	/// </summary>
	public class MainNavigationContext : SimpleContext
	{
	}
}
