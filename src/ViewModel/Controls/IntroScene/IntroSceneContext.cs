/*
 * Runs the first intro screen. Enabling shows the intro story and reports WizardStep.FirstIntro
 * through OnSoundSet. A new game, which starts by clearing stored credentials, and a successful
 * social login both lead into ContinueLoading. That method runs the login command, shows progress,
 * swaps in the second text and reports WizardStep.SecondIntro. OnOpenLoginPopup leaves for the
 * loading scene instead.
 */
using System;

using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.Wizard;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Controls.IntroScene
{
  public class IntroSceneContext : SimpleContext
  {
    public readonly BoolProperty ShowProgress = new BoolProperty();
    public readonly StringProperty IntroText = new StringProperty();
    public Action<WizardStep> OnSoundSet;

    protected override void OnEnabled()
    {
      IntroText.Set(Localizer.Instance.Localize("controls-firstIntroPopup-introStory"));
      if (OnSoundSet != null)
        OnSoundSet(WizardStep.FirstIntro);
    }

    public void OnNewGame()
    {
      AppModel.Settings.AuthServer.Credentials = null;
      ContinueLoading();
    }

    public void OnOpenLoginPopup()
    {
      // The authorization popup is opened in the callback handed to SwitchToScene, so it appears
      // only after the switch to the loading scene.
      AppViewModel.SwitchToScene(SceneId.Loading, () => AppViewModel.Popups.Open(PopupType.AuthorizationPopup));
    }

    public void OnFacebookLogin()
    {
      AppModel.Social.Facebook.Login(
        (success, error) =>
        {
          // A failed login with an empty error shows nothing and leaves the screen as it was.
          if (success)
            ContinueLoading();
          else if (!string.IsNullOrEmpty(error))
            AppViewModel.Dialogs.OpenMessageBox(error, DialogResult.Ok);
        } );
    }

    private void ContinueLoading()
    {
      AppViewModel.ExecuteLoginCmd();
      ShowProgress.Set(true);
      IntroText.Set(Localizer.Instance.Localize("controls-wizardPopup-firstIntroText"));
      if (OnSoundSet != null)
        OnSoundSet(WizardStep.SecondIntro);
    }
  }
}
