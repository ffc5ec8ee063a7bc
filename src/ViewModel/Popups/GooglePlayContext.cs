/*
 * Asks the player to sign in to Google Play. If sign-in fails, an error box is shown. If it
 * succeeds, social achievements are processed.
 */
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Popups
{
	public class GooglePlayContext : PopupContext
	{
		public StringProperty Message = new StringProperty();
		
		protected override void OnEnabled()
		{
			// The message is set each time the popup is enabled.
			Message.SetLocalizedValue("common-googlePlus-loginToGooglePlus");
		}

		public void ClosePopup()
		{
			Close(false);
		}

		public void OnClickCallback()
		{
			ClosePopup();

			// The popup is already closed when the callback runs, so the result is shown in a
			// separate message box.
			AppModel.Social.GooglePlay.ForceLogin(
				delegate(bool success)
				{
					if (!success)
					{
						AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-settings-profile-googlePlayServiceLoginError"), DialogResult.Ok);
					}
					else
					{
						using (UserReadContext userCtx = AppModel.ReadUser()) {
							userCtx.Stats.ProcessSocialAchievements();
						}
					}
				}
			);
		}
	}
}
