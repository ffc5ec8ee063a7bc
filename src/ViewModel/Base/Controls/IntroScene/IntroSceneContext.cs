/*
 * Drives the intro screen. On enable it reports the intro to advertising, sets the story text and
 * the first sound track, reads the current language, and picks which set of login buttons to show.
 * Sound is requested by raising OnSoundSet with a track name, so a handler has to be attached
 * before enabling for the first track to be heard. The new-game, Facebook and Viber handlers all
 * end in ContinueLoading, which hides the language controls, continues the login, shows progress,
 * and switches the text and the sound. Picking a different language saves the locale,
 * reinitialises the localizer and requests a login restart.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Common.Settings;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Login;
using Assets.ViewModel.Forms.AllianceSettings;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Language = Assets.Model.Gameplay.Alliances.Data.AllianceLanguage;

namespace Assets.ViewModel.Base.Controls.IntroScene
{
	public class IntroSceneContext : SimpleContext
	{
		public event Action<String> OnSoundSet;

		private Language _currentLanguage;

		public readonly BoolProperty ShowProgress = new BoolProperty();
		public readonly BoolProperty ShowLanguageChooser = new BoolProperty();
		public readonly BoolProperty ShowLanguageButton = new BoolProperty();
		public readonly IntProperty StateIndex = new IntProperty();
		public readonly IntProperty Language = new IntProperty();
		public readonly StringProperty IntroText = new StringProperty();
		public readonly Collection<LanguageListItemContext> Languages = new Collection<LanguageListItemContext>();

		protected override void OnEnabled()
		{
			AppModel.Advertising.ReportIntroScreen();

			IntroText.SetLocalizedValue("controls-firstIntroPopup-introStory");
			SetSound("sfm_1_introStory_asset");
			SetLocale();
			SetState();
		}

		protected void SetState()
		{
			// Later checks override earlier ones, so ViberOnly wins. For example, if Facebook
			// can't be used and the user is a Viber user, the state is ViberOnly and StateIndex
			// becomes 2.
			var state = States.Standart;

			if (!AppViewModel.Facebook.CanUse)
			{
				state = States.DisabledFacebook;
			}
			
			if (AppViewModel.Viber.IsAvailable && AppModel.Social.Viber.IsViberUser)
			{
				state = States.ViberOnly;
			}

			StateIndex.Set((int)state);
		}

		protected void SetSound(string track)
		{
			// The event is raised only when a handler is attached; with no handler the track
			// request is dropped.
			if(OnSoundSet != null)
			{
				OnSoundSet(track);
			}
		}

		protected void SetLocale()
		{
			_currentLanguage = AppModel.GetCurrentLanguage();

			Language.Set((int)_currentLanguage);

			// The language button is hidden only when the current language's numeric value is 0.
			ShowLanguageButton.Set(Language != 0);
		}

		public void OnViberClick()
		{
			AppViewModel.Viber.Login(delegate
			{
				ContinueLoading(LoginParams.Viber());
			});
		}

		public void OnClose()
		{
			ShowLanguageChooser.Set(false);
		}		

		public void OnNewGame()
		{
			ContinueLoading(LoginParams.Default());
		}

		public void OnOpenLoginPopup()
		{
			// The authorization popup is opened from the callback given to SwitchToScene, after
			// the request to switch to the Loading scene.
			AppViewModel.SwitchToScene(SceneId.Loading, delegate
			{
				AppViewModel.Popups.Open(
					PopupType.BraredexIdAuthorization, 
					new AuthorizationContext.State { 
						BraredexIdMode = true 
					}
				);
			});
		}

		public void OnFacebookLogin()
		{
			AppViewModel.Facebook.Login(delegate
			{
				ContinueLoading(LoginParams.Facebook());
			});
		}

		public void OnLanguageClick()
		{
			// The list is rebuilt each time the chooser opens, so the Selected flag matches the
			// current language.
			LoadLanguages();

			ShowLanguageChooser.Set(true);
		}

		private void LoadLanguages()
		{
			Languages.Set(GetLanguages());
		}

		private IEnumerable<LanguageListItemContext.State> GetLanguages()
		{
			// A lazy iterator: each item marks whether it is the current language and sends clicks
			// to LanguageChanged.
			foreach (var language in AppModel.Settings.GetEnabledLanguages())
			{
				yield return new LanguageListItemContext.State
				{
					Language = language,
					Selected = language == _currentLanguage,
					OnItemClick = LanguageChanged
				};
			}
		}

		private void LanguageChanged(Language newLanguage)
		{
			// Clicking the language that is already selected does nothing, and the chooser stays
			// open.
			if(_currentLanguage == newLanguage)
			{
				return;
			}

			string locale = LanguageHelper.ToLocale(newLanguage);

			// _currentLanguage is left unchanged here; instead the locale is saved and a restart
			// is requested with default login parameters.
			AppModel.Settings.SaveDeviceLocale(locale);

			AppViewModel.InitLocalizer();
			AppViewModel.Login.RequestRestart(LoginParams.Default());
		}
		
		/// <summary>
		/// Virtual, so NewIntroSceneContext can change the order of these steps and which text is
		/// shown. In this version the sound track is requested last, after ShowProgress is turned
		/// on.
		/// </summary>
		protected virtual void ContinueLoading(LoginParams loginParams)
		{
			ShowLanguageChooser.Set(false);
			ShowLanguageButton.Set(false);
			AppViewModel.Login.ContinueLogin(loginParams);

			ShowProgress.Set(true);

			IntroText.SetLocalizedValue("controls-wizardPopup-firstIntroText");
			SetSound("sfm_2_firstIntroText_asset");
		}

		/// <summary>
		/// Cast to int and stored in StateIndex: Standart is 0, DisabledFacebook is 1 and ViberOnly
		/// is 2.
		/// </summary>
		public enum States
		{
			Standart,
			DisabledFacebook,
			ViberOnly
		}
	}
}
