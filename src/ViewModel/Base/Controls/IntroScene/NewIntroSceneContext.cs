/*
 * A variant of the intro screen that fills its labels from the welcome-screen data in settings.
 * This includes three text lines, the third showing the user count, the button captions, and a
 * gift description with its type and count. Its OnEnabled does not call the base method. It
 * reports the intro and sets the locale and state itself, but requests no opening sound track.
 * ContinueLoading requests the second track first and sets IntroText to the intro-story key, where
 * the base uses the first-intro key.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Login;

namespace Assets.ViewModel.Base.Controls.IntroScene
{
	public class NewIntroSceneContext : IntroSceneContext
	{
		public readonly StringProperty FirstString = new StringProperty();
		public readonly StringProperty SecondString = new StringProperty();
		public readonly StringProperty ThirdString = new StringProperty();
		public readonly StringProperty NewGameButtonText = new StringProperty();
		public readonly StringProperty FacebookButtonText = new StringProperty();
		public readonly StringProperty BraredexIdButtonText = new StringProperty();
		public readonly StringProperty Description = new StringProperty();
		public readonly IntProperty Type = new IntProperty();
		public readonly StringProperty Count = new StringProperty();

		protected override void OnEnabled()
		{
			// WelcomeScreenData supplies UsersCount for the third line, and Data.GiftType and
			// Data.GiftCount for the gift.
			var data = AppModel.Settings.WelcomeScreenData;

			AppModel.Advertising.ReportIntroScreen();
			
			FirstString.SetLocalizedValue("introLoadingScene-mainText-firstLine");
			SecondString.SetLocalizedValue("introLoadingScene-mainText-secondLine");
			ThirdString.SetLocalizedValue("introLoadingScene-mainText-thirdLine", data.UsersCount);
			NewGameButtonText.SetLocalizedValue("introLoadingScene-buttons-newGame");
			FacebookButtonText.SetLocalizedValue("introLoadingScene-buttons-facebook");
			BraredexIdButtonText.SetLocalizedValue("introLoadingScene-buttons-braredexId");
			Description.SetLocalizedValue("introLoadingScene-gift-description");
			Type.Set(data.Data.GiftType);
			Count.Set(data.Data.GiftCount);
			
			SetLocale();
			// SetState applies the same login-button rules as the base screen.
			SetState();
		}

		protected override void ContinueLoading(LoginParams loginParams)
		{
			// The sound is requested before any UI change here, while the base requests it last.
			SetSound("sfm_2_firstIntroText_asset");			
			ShowLanguageChooser.Set(false);
			ShowLanguageButton.Set(false);
			AppViewModel.Login.ContinueLogin(loginParams);

			ShowProgress.Set(true);

			IntroText.SetLocalizedValue("controls-firstIntroPopup-introStory");
		}
	}
}
