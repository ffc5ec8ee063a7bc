/*
 * Exposes the Google Play games service to the view as two bool properties and three click
 * handlers. Refresh copies the supported and authenticated flags from the model's GooglePlay
 * object, and Subscribe hands that object's login-status-changed event to Subscriber.Enable.
 * OnLogin forces a login and then either shows an error box or processes social achievements under
 * a user read context.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Controls
{
    public class GooglePlayGamesContext : RefreshableContext
    {
		public readonly BoolProperty GooglePlayIsAvailable = new BoolProperty();
		public readonly BoolProperty GooglePlayIsAuthenticated = new BoolProperty();

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(AppModel.Social.GooglePlay.OnLoginStatusChaged);
		}

		protected override void Refresh(UserReadContext user)
		{
			GooglePlayIsAvailable.Set(AppModel.Social.GooglePlay.IsSupported);
			GooglePlayIsAuthenticated.Set(AppModel.Social.GooglePlay.IsAuthenticated);
		}

		public void OnLogin()
		{
			AppModel.Social.GooglePlay.ForceLogin(delegate(bool success)
			{
				// The flag is set straight from the callback result, so the view changes without
				// waiting for a refresh.
				GooglePlayIsAuthenticated.Set(success);

				// On failure a login error is shown, as the other callers of ForceLogin do.
				if (!success)
				{
					AppViewModel.Dialogs.OpenMessageBox(
						Model.Common.Localization.Localizer.Instance.Localize("forms-settings-profile-googlePlayServiceLoginError"), 
						DialogResult.Ok, 
						true, 
						null, 
						null, 
						null, 
						false, 
						ButtonColor.Red
					);

					// Achievements are processed only after a successful login.
					return;
				}

				// The using block disposes the read context once the stats have been processed.
				using (var userReadContext = AppModel.ReadUser())
				{
					userReadContext.Stats.ProcessSocialAchievements();
				}
			});
		}

		public void OnGooglePlusLogout()
		{
			AppModel.Social.GooglePlay.Logout();
			// Set to false at once so the view shows the logged-out state immediately.
			GooglePlayIsAuthenticated.Set(false);
		}

		public void OnGooglePlayAchievementsClick()
		{
			AppModel.Social.GooglePlay.ShowAchievements();
		}
	}
}
