/*
 * Exposes Game Center availability and sign-in flags and forwards login and achievement requests
 * to AppModel.Social.GameCenter, attempting login only when IsAvailable is set.
 */
using Assets.Model;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;


namespace Assets.ViewModel.Base.Controls
{
	public class GameCenterServiceContext : SimpleContext
	{
		public readonly BoolProperty IsAvailable = new BoolProperty();
		public readonly BoolProperty IsAuthenticated = new BoolProperty();

		/// <summary>
		/// Enabling runs none of the base class's OnEnabled code.
		/// </summary>
		protected override void OnEnabled()
		{
		}

		public void Login()
		{
			if (IsAvailable)
				AppModel.Social.GameCenter.Login();
		}

		public void ShowAchievements()
		{
			AppModel.Social.GameCenter.ShowAchievements();
		}
	}
}
