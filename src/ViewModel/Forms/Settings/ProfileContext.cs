/*
 * Backs the profile tab of the settings form: account status, name and email, and Google Play and
 * Facebook sign-in state. Set fills the flags from the stored credentials, the user's social data
 * and the social services. The handlers then open forms, request links from the server, or run
 * sign-in and logout flows, updating the flags from their callbacks. Logout, and the Yes answer in
 * the Facebook login flow, clear the credentials and restart the app.
 */
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Login;
using Assets.ViewModel.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Forms.Authorization;
using Assets.ViewModel.Popups;
using UnityEngine;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Authorization;

namespace Assets.ViewModel.Forms.Settings
{
    public class ProfileContext : SimpleContext
    {
        #region Properties

        public readonly StringProperty Name = new StringProperty();

        public readonly StringProperty Email = new StringProperty();

        public readonly BoolProperty IsAuthorized = new BoolProperty();
        public readonly BoolProperty IsApproved = new BoolProperty();
        public readonly BoolProperty GooglePlayIsAvailable = new BoolProperty();
        public readonly BoolProperty GooglePlayIsAuthenticated = new BoolProperty();
        public readonly StringProperty GooglePlusSignInText = new StringProperty();

        public readonly BoolProperty FacebookInited = new BoolProperty();
        public readonly BoolProperty FacebookIsAuthenticated = new BoolProperty();

        #endregion

        #region Implementation 

        public ProfileContext()
        {
        }

        /// <summary>
        /// Name and Email are only set for non-guest credentials, so for a guest they keep whatever
        /// they held before.
        /// </summary>
        public void Set(UserReadContext user)
        {
            IsAuthorized.Set(!AppModel.Settings.AuthServer.Credentials.IsGuest);
            IsApproved.Set(user.RawSocialData.IsApproved);
            if (IsAuthorized.Value)
            {
                Name.Set(user.RawSocialData.FullName);
                Email.Set(AppModel.Settings.AuthServer.Credentials.Email);
            }

            GooglePlayIsAvailable.Set(AppModel.Social.GooglePlay.IsSupported);
            GooglePlayIsAuthenticated.Set(AppModel.Social.GooglePlay.IsAuthenticated);
            
            // The Facebook flags are set in a callback that runs once the Facebook service has
            // initialised, so FacebookInited stays false until then.
            AppModel.Social.Facebook.PerformAfterInit(()=>
            {
                FacebookInited.Set(true);
                FacebookIsAuthenticated.Set(AppModel.Social.Facebook.IsLoggedIn);
            });
        }

        /// <summary>
        /// Asks the server for a change-email link and opens it in the browser only when the
        /// command succeeds. OnChangePassword does the same for the password link.
        /// </summary>
        public void OnChangeEmail()
        {
            var linkAction = new GetActionLinkCmd(GetActionLinkCmd.LinkAction.ChangeEmail);
            linkAction.IfOk(cmd=>Application.OpenURL(linkAction.Link)).Execute();
        }

        public void OnChangePassword()
        {
            var linkAction = new GetActionLinkCmd(GetActionLinkCmd.LinkAction.ChangePassword);
            linkAction.IfOk(cmd => Application.OpenURL(linkAction.Link)).Execute();
        }

        public void OnSendNewEmail()
        {
            new SendConfirmationEmailCmd().IfOk(cmd=>
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-settings-profile-confirmationEmailSent"), DialogResult.Ok, true);
            }).Execute();
        }

        /// <summary>
        /// After OK, this logs out of Facebook and clears both the saved authorised credentials and
        /// the current ones. It then sets the auth option to InteractionRequired before restarting.
        /// </summary>
        public void OnLogout()
        {
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-logoutConfirmation-text"), DialogResult.Ok | DialogResult.Cancel, true,
                result =>
                {
                    if (result != DialogResult.Ok)
                        return;

                    AppModel.Social.Facebook.Logout();
                    AuthenticateUtils.SaveCredentials(AuthenticateUtils.AccountType.Authorized, null);
                    AppModel.Settings.AuthServer.Credentials = null;
                    AuthenticateUtils.Option = AuthenticateUtils.AuthOption.InteractionRequired;
                    AppViewModel.Restart();
                });
        }

        public void OnCreateAccount()
        {
            AppViewModel.Forms.Open(FormType.RegistrationForm);
        }

        public void OnSignIn()
        {
            AppViewModel.Forms.Open(FormType.LoginForm, new LoginContext.State());
        }

        /// <summary>
        /// Opens the login form in its LinkAccount mode, where OnSignIn opens it with a default
        /// state.
        /// </summary>
        public void OnUserExistingAccount()
        {
            AppViewModel.Forms.Open(FormType.LoginForm,
                new LoginContext.State() { ShowState = LoginContext.State.Operation.LinkAccount });
        }

        /// <summary>
        /// The flag follows the callback's result. On success the user's social achievements are
        /// processed; on failure an error message is shown.
        /// </summary>
        public void OnGooglePlusLogin()
        {
            AppModel.Social.GooglePlay.ForceLogin((success) =>
            {
                GooglePlayIsAuthenticated.Set(success);
                if (!success)
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-settings-profile-googlePlayServiceLoginError"), DialogResult.Ok, true);
                }
                else
                {
                    using (var user = AppModel.ReadUser())
                    {
                        user.Stats.ProcessSocialAchievements();
                    }
                }
            });
        }

        public void OnGooglePlusLogout()
        {
            AppModel.Social.GooglePlay.Logout();
            GooglePlayIsAuthenticated.Set(false);
        }

        /// <summary>
        /// Blocks the UI until one of two callbacks runs, and both of them unblock it. The first
        /// callback reports the result, shows any message, sets the flag and updates the account on
        /// success.
        /// </summary>
        public void FacebookLogin()
        {
            AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
            AppModel.Social.Facebook.LoginAndConnect((success, message) =>
            {
                AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
                if (!string.IsNullOrEmpty(message))
                {
                    AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Ok, true);
                }

                FacebookIsAuthenticated.Set(success);

                if (success)
                {
                    AppModel.Social.Facebook.UpdateAccount();
                }

            }, (message)=>
            {
                // This second callback shows its message as a Yes/No question. Yes clears the
                // credentials, sets the force-login option and restarts; No logs out of Facebook.
                AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
                AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Yes | DialogResult.No, false, result=>
                {                
                    if (result == DialogResult.Yes)
                    {
                        AuthenticateUtils.Option = AuthenticateUtils.AuthOption.ForceLogin;
                        AppModel.Settings.AuthServer.Credentials = null;
                        AppViewModel.Restart();
                    }
                    else
                    {
                        FacebookLogout();
                    }
                });
            });
        }

        /// <summary>
        /// Clears the flag directly without waiting for any callback.
        /// </summary>
        public void FacebookLogout()
        {
            AppModel.Social.Facebook.Logout();
            FacebookIsAuthenticated.Set(false);
        }

        public void FacebookInvite()
        {
            AppModel.Social.Facebook.SendInvites();
        }
        #endregion
    }
}
