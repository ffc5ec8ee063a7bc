/*
 * Shows game loading progress by turning each loading-stage event into a localized status line, a
 * start and end progress fraction, and a user info string. HandleStatus, overridden from
 * BaseLoadingContext, receives the stage and sets all four public properties.
 */
using Assets.Model;
using Assets.Model.Common;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Common
{
	public class LoadingStateContext : BaseLoadingContext
	{
		/// <summary>
		/// Holds the initialize text until the first stage arrives.
		/// </summary>
		public readonly StringProperty ProgressStatus = new StringProperty(Localizer.Instance.Localize("globalApp-gameLoadingStatus-initialize"));
		public readonly FloatProperty ProgressValue = new FloatProperty();
		/// <summary>
		/// Upper end of the current stage's range; ProgressValue holds its lower end.
		/// </summary>
		public readonly FloatProperty EndValue = new FloatProperty();
		public readonly StringProperty ProgressText = new StringProperty();

		protected override void HandleStatus(GlobalEventGameLoadingProgress e)
		{
			string text = Localizer.Instance.Localize("globalApp-gameLoadingStatus-loading");
			// Defaults kept for a stage not listed below: the generic loading text and a range
			// from 0 to 0.
			float progress = 0f;
			float resultProgress = 0f;

			if (e == GlobalEventGameLoadingProgress.CheckCredentials)
			{
				text = Localizer.Instance.Localize("globalApp-gameLoadingStatus-checkCredentials");
				progress = 0.1f;
				resultProgress = 0.2f;
			}
			else if (e == GlobalEventGameLoadingProgress.Authenticating)
			{
				text = Localizer.Instance.Localize("globalApp-gameLoadingStatus-authentication");
				progress = 0.2f;
				resultProgress = 0.3f;
			}
			else if (e == GlobalEventGameLoadingProgress.Authenticated)
			{
				text = Localizer.Instance.Localize("globalApp-gameLoadingStatus-authenticationOk");
				progress = 0.3f;
				resultProgress = 0.4f;
			}
			else if (e == GlobalEventGameLoadingProgress.BundlesLoading)
			{
				text = Localizer.Instance.Localize("globalApp-gameLoadingStatus-bundlesLoading");
				progress = 0.4f;
				resultProgress = 0.5f;
			}
			else if (e == GlobalEventGameLoadingProgress.SingIn)
			{
				text = Localizer.Instance.Localize("globalApp-gameLoadingStatus-signIn");
				progress = 0.5f;
				resultProgress = 0.6f;
			}
			else if (e == GlobalEventGameLoadingProgress.Redirecting)
			{
				text = Localizer.Instance.Localize("globalApp-gameLoadingStatus-redirection");
				// Redirecting sits between SingIn and ModelStarting, so its range runs from 0.55
				// to 0.6 and ends where SingIn's range ends.
				progress = 0.55f;
				resultProgress = 0.6f;
			}
			else if (e == GlobalEventGameLoadingProgress.ModelStarting)
			{
				text = Localizer.Instance.Localize("globalApp-gameLoadingStatus-dataLoading");
				progress = 0.6f;
				resultProgress = 0.7f;
			}
			else if (e == GlobalEventGameLoadingProgress.ModelStarted)
			{
				text = Localizer.Instance.Localize("globalApp-gameLoadingStatus-singInOk");
				progress = 0.7f;
				// ModelStarted spans the widest step, from 0.7 to 0.9.
				resultProgress = 0.9f;
			}
			else if (e == GlobalEventGameLoadingProgress.MainSceneLoading)
			{
				text = Localizer.Instance.Localize("globalApp-gameLoadingStatus-mainSceneLoading");
				progress = 0.9f;
				resultProgress = 1f;
			}

			ProgressStatus.Set(text);
			ProgressValue.Set(progress);
			EndValue.Set(resultProgress);
			// Refreshed on every stage from the current settings' user info string.
			ProgressText.Set(AppModel.Settings.ToUserInfoString());
		}
	}
}
