/*
 * Drives the account popup, where the player either signs in with email and password or moves on
 * without signing in. Set pre-fills the saved email and, if a password hash is stored, a fake
 * password that keeps the hash in _passwordHash until the field is edited. OnEnter validates the
 * fields, stores the new credentials in settings and restarts the app. The other handlers continue
 * as the stored guest, reset all stored credentials to start as a new user, or open the login or
 * forgot-password flows.
 */
using Assets.Model;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Login;
using Assets.Model.Network.AuthServer;
using Assets.Model.Network.GameServer.Utils;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Authorization;
using UnityEngine;

namespace Assets.ViewModel.Popups
{
    public class AuthorizationContext : PopupContext<AuthorizationContext.State>
    {
        public readonly BoolProperty HasGuestAccount = new BoolProperty();

        public readonly StringProperty Email = new StringProperty();
        public readonly StringProperty Password = new StringProperty();
        public readonly StringProperty ErrorMessage = new StringProperty();

        public readonly StringProperty ContinueInfoText = new StringProperty();
        /// <summary>
        /// True when an email is saved but no password hash is.
        /// </summary>
        public readonly BoolProperty IsAdditionalInfoAvaliable = new BoolProperty();
        public readonly StringProperty AdditionalInfoText = new StringProperty();

        /// <summary>
        /// Saved hash that OnEnter reuses while the password field still holds the fake value. It
        /// is cleared as soon as the field changes.
        /// </summary>
        private string _passwordHash;

       
        public class State
        {
        }

        protected override void Set()
        {
            var email = string.Empty;
            var password = string.Empty;
            if (AppModel.Settings.AuthServer.Credentials != null)
            {
                email = AppModel.Settings.AuthServer.Credentials.Email;
                // Если есть hash пароль, отображаем фейковое значение пароля и запоминаем имеющееся значение
                if (!string.IsNullOrEmpty(AppModel.Settings.AuthServer.Credentials.Password))
                {
                    password = "12345678";
                    _passwordHash = AppModel.Settings.AuthServer.Credentials.Password;
                }
            }

            // _passwordHash has already been set above at this point, so this checks the saved
            // data, not the displayed field.
            IsAdditionalInfoAvaliable.Set(!string.IsNullOrEmpty(email) && string.IsNullOrEmpty(_passwordHash));
            Email.Set(email);
            Password.Set(password);
            ErrorMessage.Set(string.Empty);

            var continueGame = Localizer.Instance.Localize("forms-login-continueGame");
            ContinueInfoText.Set(Localizer.Instance.Localize("forms-autorization-continueInfo", continueGame));

            AdditionalInfoText.Set(Localizer.Instance.Localize("forms-autorization-additionalLoginInfo"));

            var guestCredentials = AuthenticateUtils.GetGuestCredentials();
            var authorizedCredentials = AuthenticateUtils.GetAuthorizedCredentials();
            // A separate guest account exists when guest credentials are stored and there are no
            // authorized credentials, or when the two SocialId values differ. The extra HasValue
            // comparison covers the case where only one side has a SocialId.
            HasGuestAccount.Set(guestCredentials != null && (authorizedCredentials == null || authorizedCredentials.SocialId != guestCredentials.SocialId ||(authorizedCredentials.SocialId.HasValue != guestCredentials.SocialId.HasValue)));

            // The handler is added after Password has been filled with the fake value, so
            // pre-filling does not clear the saved hash; only a later edit does.
            Password.OnChange += () => _passwordHash = null;
        }

        public void OnEnter()
        {
            string errorMessage = null;
            // Checks run in order and only the first failure is shown: an empty email, then an
            // email that does not match AuthenticateCmd.EmailRegex, then an empty password.
            if (string.IsNullOrEmpty(Email.Value))
                errorMessage = Localizer.Instance.Localize("forms-registration-errorEmptyEmail");
            else if (!AuthenticateCmd.EmailRegex.IsMatch(Email.Value))
                errorMessage = Localizer.Instance.Localize("forms-registration-errorNotValidEmail");
            else if (string.IsNullOrEmpty(Password.Value))
                errorMessage = Localizer.Instance.Localize("forms-registration-errorEmptyPass");

            if (!string.IsNullOrEmpty(errorMessage))
            {
                AppViewModel.Dialogs.OpenMessageBox(errorMessage, DialogResult.Ok);
                return;
            }

            // A password the player typed is hashed here; the untouched fake value is never
            // hashed, and the saved hash is used instead.
            var passwordHash = string.IsNullOrEmpty(_passwordHash) ? SignatureUtils.GetMd5Hash(Password.Value) : _passwordHash;
            AppModel.Settings.AuthServer.Credentials = new AuthServerUserCredentials { Email = Email.Value, Password = passwordHash };
            AppViewModel.Restart();
        }

        public void OnForgotPassword()
        {
            var linkAction = new Model.Gameplay.Login.GetActionLinkCmd(Model.Gameplay.Login.GetActionLinkCmd.LinkAction.ForgotPassword);
            // The link is opened only if the command succeeds. On failure nothing is opened.
            linkAction.IfOk(cmd => Application.OpenURL(linkAction.Link)).Execute();
        }

        public void OnNewGame()
        {
            // When a separate guest account exists, the player must confirm first, because
            // LoginWithNewUser discards the stored guest credentials.
            if (HasGuestAccount.Value)
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-login-hasGuestAccountWarning"), DialogResult.Yes | DialogResult.No, false, result =>
                {
                    if (result == DialogResult.Yes)
                    {
                        LoginWithNewUser();
                    }
                });
            else
                LoginWithNewUser();
        }

        public void OnContinueGame()
        {
            // If no guest credentials are stored, this sets the settings credentials to null
            // before the restart.
            AppModel.Settings.AuthServer.Credentials = AuthenticateUtils.GetGuestCredentials();
            AppViewModel.Restart();
        }

        public void OnSupport()
        {
            AppViewModel.Support.ShowConversation();
        }

        public void OnOpenLoginForm()
        {
            // The login form is opened in link-account mode before Forms.Close is called.
            AppViewModel.Forms.Open(FormType.LoginForm, new LoginContext.State {ShowState = LoginContext.State.Operation.LinkAccount});
            AppViewModel.Forms.Close();
        }

        /// <summary>
        /// Logs out of the social login, clears both stored credential sets and the settings
        /// credentials, and then calls InitCredentials before the restart.
        /// </summary>
        private static void LoginWithNewUser()
        {
            AppModel.Social.Facebook.Logout();
            AuthenticateUtils.SaveCredentials(AuthenticateUtils.AccountType.Authorized, null);
            AuthenticateUtils.SaveCredentials(AuthenticateUtils.AccountType.Guest, null);
            AppModel.Settings.AuthServer.Credentials = null;
            AuthenticateUtils.InitCredentials();
            AppViewModel.Restart();
        }
    }
}
