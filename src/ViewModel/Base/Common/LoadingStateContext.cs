/*
 * Drives the loading screen. Each loading-progress event becomes a localized status line, a start
 * value and an end value for a progress band between 0 and 1, plus a line of user information from
 * settings. Init sets the initial status before any event arrives.
 */
namespace Assets.ViewModel.Base.Common
{
	using Common.Contextes.Core;
	using Assets.ViewModel.Common.Contextes.Core;

    using Model.Base;
    using Assets.Model;
	using Model.Base.Common;
	using Assets.Model.Common;
	using Model.Common.Localization;
	using Model.Base.Gameplay;
	using Assets.Model.Gameplay;

	public class LoadingStateContext : BaseLoadingContext
	{
		public readonly StringProperty ProgressStatus = new StringProperty();
		/// <summary>
		/// Start of the band for the current stage.
		/// </summary>
		public readonly FloatProperty ProgressValue = new FloatProperty();
		/// <summary>
		/// End of the band for the current stage; the two bundle stages scale it by download
		/// progress.
		/// </summary>
		public readonly FloatProperty EndValue = new FloatProperty();

        public readonly StringProperty ProgressText = new StringProperty();

       
		public LoadingStateContext()
		{
		}

		public override void Init()
		{
			ProgressStatus.Set(Localizer.Instance.Localize(Localizer.KEY_GLOBALAPP_GAMELOADINGSTATUS_INITIALIZE));
		}

		protected override void HandleStatus(GlobalEventGameLoadingProgress e)
		{
			string status = Localizer.Instance.Localize(Localizer.KEY_GLOBALAPP_GAMELOADINGSTATUS_LOADING);
			// A stage that matches no branch keeps the generic loading text with both values at 0.
			float progressValue = 0;
			float endValue = 0;

			if (e == GlobalEventGameLoadingProgress.CheckCredentials)
			{
				status = Localizer.Instance.Localize(Localizer.KEY_GLOBALAPP_GAMELOADINGSTATUS_CHECKCREDENTIALS);
				progressValue = 0.10f;
				endValue = 0.10f;
			}
			else if (e == GlobalEventGameLoadingProgress.Authenticating)
			{
				status = Localizer.Instance.Localize(Localizer.KEY_GLOBALAPP_GAMELOADINGSTATUS_AUTHENTICATION);
				progressValue = 0.10f;
				endValue = 0.2f;
			}
			else if (e == GlobalEventGameLoadingProgress.Authenticated)
			{
				status = Localizer.Instance.Localize(Localizer.KEY_GLOBALAPP_GAMELOADINGSTATUS_AUTHENTICATIONOK);
				progressValue = 0.2f;
				endValue = 0.2f;
			}
			else if (e == GlobalEventGameLoadingProgress.BundlesLoading)
			{
				status = Localizer.Instance.Localize(Localizer.KEY_GLOBALAPP_GAMELOADINGSTATUS_BUNDLESLOADING);
				progressValue = 0.2f;
				// Bundle loading spans 0.2 to 0.6. With bundle progress 0.5, the end is 0.2 + 0.4
				// * 0.5 = 0.4, and full progress reaches 0.6, where sign-in begins.
				endValue = 0.2f + 0.4f * AppViewModel.AppView.Bundles.Progress;
			}
			else if (e == GlobalEventGameLoadingProgress.SingIn)
			{
                status = Localizer.Instance.Localize("globalApp-gameLoadingStatus-signIn");
				progressValue = 0.6f;
				// Sign-in and redirecting share the same 0.6 to 0.85 band.
				endValue = 0.85f;
			}
			else if (e == GlobalEventGameLoadingProgress.Redirecting)
			{
                status = Localizer.Instance.Localize(Localizer.KEY_GLOBALAPP_GAMELOADINGSTATUS_REDIRECTION);
                progressValue = 0.6f;
                endValue = 0.85f;
			}
			else if (e == GlobalEventGameLoadingProgress.ModelStarting)
			{
				status = Localizer.Instance.Localize(Localizer.KEY_GLOBALAPP_GAMELOADINGSTATUS_DATALOADING);
				progressValue = 0.85f;
				endValue = 0.9f;
			}
			else if (e == GlobalEventGameLoadingProgress.ModelStarted)
			{
                status = Localizer.Instance.Localize("globalApp-gameLoadingStatus-singInOk");
				progressValue = 0.9f;
				endValue = 0.9f;
			}
			else if (e == GlobalEventGameLoadingProgress.DelayedBundlesLoading)
			{
				status = Localizer.Instance.Localize("globalApp-gameLoadingStatus-singInOk");
				progressValue = 0.9f;
				// Delayed bundles span 0.9 to 0.95. Progress 0.5 gives 0.925, and completion meets
				// the 0.95 start of main-scene loading.
				endValue = 0.9f + 0.05f * AppViewModel.AppView.Bundles.Progress;
			}
			else if (e == GlobalEventGameLoadingProgress.MainSceneLoading)
			{
				status = Localizer.Instance.Localize(Localizer.KEY_GLOBALAPP_GAMELOADINGSTATUS_MAINSCENELOADING);
				progressValue = 0.95f;
				endValue = 1f;
			}

			ProgressStatus.Set(status);
			ProgressValue.Set(progressValue);
			EndValue.Set(endValue);

            // Refreshed on every event, whatever the stage.
            ProgressText.Set(AppModel.Settings.ToUserInfoString());
		}
	}
}
