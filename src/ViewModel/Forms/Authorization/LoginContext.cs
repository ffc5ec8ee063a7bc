/*
 * Drives the sign-in form, which either logs into an existing account or links one to the current
 * session, depending on the state it is opened with. Refresh picks the title, descriptions and
 * button text for the chosen operation and clears both inputs. OnActionClick checks the inputs
 * locally and then hands off to PerformAuthAction. PerformAuthAction puts new credentials into the
 * shared auth settings, runs the authenticate command, and puts the previous credentials back on
 * error.
 */
using Assets.Model;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Events;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Login;
using Assets.Model.Network.AuthServer;
using Assets.Model.Network.GameServer.Utils;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Popups;
using UnityEngine;

namespace Assets.ViewModel.Forms.Authorization
{
    public class LoginContext : FormContext<LoginContext.State>
    {
        /// <summary>
        /// Set before an auth command starts and cleared in its IfFinished callback, so repeated
        /// clicks during a request start no second command.
        /// </summary>
        private volatile bool _authCommandStarted;

        public readonly StringProperty FirstDescription = new StringProperty();
        public readonly StringProperty SecondDescription = new StringProperty();
        public readonly StringProperty EMail = new StringProperty();
        public readonly StringProperty Password = new StringProperty();
        public readonly StringProperty ActionText = new StringProperty();

        public class State
        {
            public enum Operation
            {
                LoginWithAccount,
                LinkAccount
            }

            public Operation ShowState;
        }

        public bool IsLinked { get; private set; }
        protected override void Refresh(UserReadContext user)
        {
            // Any value other than LoginWithAccount, which here means LinkAccount, gets the link
            // texts.
            if (CurrentState.ShowState == State.Operation.LoginWithAccount)
            {
                FirstDescription.SetLocalizedValue("forms-login-loginTopDescription");
                SecondDescription.SetLocalizedValue("forms-login-loginBottomDescription");
                TitleText.SetLocalizedValue("forms-signIn-header");
                ActionText.SetLocalizedValue("forms-signIn-signIn");
            }
            else
            {
                FirstDescription.SetLocalizedValue("forms-login-linkTopDescription");
                SecondDescription.SetLocalizedValue("forms-login-linkBottomDescription");
                TitleText.SetLocalizedValue("forms-signIn-linkHeader");
                ActionText.SetLocalizedValue("forms-signIn-link");
            }

            // Inputs are wiped on every refresh, so reopening the form never shows an earlier
            // email or password.
            EMail.Set(string.Empty);
            Password.Set(string.Empty);
        }

        public void OnActionClick()
        {
            string message = null;
            // Checks run in order and only the first failure is reported, e.g. an empty email
            // hides any password problem.
            if (string.IsNullOrEmpty(EMail.Value))
                message = Localizer.Instance.Localize("forms-registration-errorEmptyEmail");
            else if (!AuthenticateCmd.EmailRegex.IsMatch(EMail.Value))
                message = Localizer.Instance.Localize("forms-registration-errorNotValidEmail");
            else if (string.IsNullOrEmpty(Password.Value))
                message = Localizer.Instance.Localize("forms-registration-errorEmptyPass");

            if (!string.IsNullOrEmpty(message))
            {
                AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Ok);
                return;
            }

            // The operation is read from the current state at click time, so the same button
            // performs login or link.
            PerformAuthAction(CurrentState.ShowState);
        }

        public void OnRestorePassword()
        {
            // The forgot-password link comes from a server command; the browser opens only when it
            // succeeds.
            var linkAction = new GetActionLinkCmd(GetActionLinkCmd.LinkAction.ForgotPassword);
            linkAction.IfOk(cmd => { Application.OpenURL(linkAction.Link); }).Execute();
        }

        private void PerformAuthAction(State.Operation operation)
        {
            // Returns silently while a previous request is still running.
            if (_authCommandStarted)
                return;

            _authCommandStarted = true;

            // Kept so the error path can restore the settings exactly as they were.
            var oldCredentials = AppModel.Settings.AuthServer.Credentials;
            // The password is stored as its MD5 hash, not as typed; the command below is created
            // with a null argument, so these settings hold the only credentials given here.
            AppModel.Settings.AuthServer.Credentials = new AuthServerUserCredentials
                {
                    Email = EMail.Value,
                    Password = SignatureUtils.GetMd5Hash(Password.Value)
                };

            // Linking keeps the existing session's security key and social id next to the new
            // email and password.
            if (operation == State.Operation.LinkAccount)
            {
                AppModel.Settings.AuthServer.Credentials.AuthSecurityKey = oldCredentials.AuthSecurityKey;
                AppModel.Settings.AuthServer.Credentials.SocialId = oldCredentials.SocialId;
            }

            new AuthenticateCmd(null)
                .IfOk(cmd =>
                    {
                        switch (operation)
                        {
                            case State.Operation.LoginWithAccount:
                                // A successful login restarts the whole view model under the new
                                // account.
                                AppViewModel.Restart();
                                break;
                            case State.Operation.LinkAccount:
                                IsLinked = true;
                                AppViewModel.Dialogs.OpenMessageBox(
                                    Localizer.Instance.Localize("forms-settings-signIn-linkSuccess"), DialogResult.Ok);
                                // After a link, the saved guest credentials are cleared and the
                                // user returns to the previous form.
                                AuthenticateUtils.SaveCredentials(
                                    AuthenticateUtils.AccountType.Guest, null);
                                AppViewModel.Forms.OpenPrevious();
                                break;
                        }
                    })
                .IfError(cmd =>
                    {
                        // Restores the credentials captured before the attempt, so a failed login
                        // leaves the earlier account active.
                        AppModel.Settings.AuthServer.Credentials = oldCredentials;

                        var message = AppModel.Errors.GetMessage(cmd.Response.FaultDto, ErrorSource.Auth);
                        // The error is queued as a global event and not shown here, letting a
                        // shared handler display it.
                        StaticEvent.DispatchEnqueue(new GlobalEventAuthCmdError
                            {
                                Command = cmd,
                                Message = message,
                                Buttons = DialogResult.Ok
                            });
                    })
                .IfFinished(cmd => { _authCommandStarted = false; })
                .Execute();
        }
    }
}
