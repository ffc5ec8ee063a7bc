/*
 * Exposes Game Center state to the view as bindable flags and forwards login and achievement
 * requests to the social model. Refresh copies the authentication state from the model.
 */
namespace Assets.ViewModel.Base.Common
{
	using Model.Base;
	using Assets.Model;
	using Model.Base.Gameplay;
	using Assets.Model.Gameplay;

	using Common.Contextes.Core;
	using Assets.ViewModel.Common.Contextes.Core;

	using ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Common.Contextes;

	public class GameCenterControl : RefreshableContext
	{
		public readonly BoolProperty IsAvailable = new BoolProperty();
		public readonly BoolProperty IsAuthenticated = new BoolProperty();

		public GameCenterControl()
		{
		}

		protected override void Refresh(UserReadContext user)
		{
			IsAuthenticated.Set(AppModel.Social.GameCenter.IsAuthenticated);
		}

		public void Login()
		{
			// The login request is sent only while IsAvailable reads true.
			if (this.IsAvailable)
			{
				AppModel.Social.GameCenter.Login();
			}
		}

		public void ShowAchievements()
		{
			AppModel.Social.GameCenter.ShowAchievements();
		}
	}
}
