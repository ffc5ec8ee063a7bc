/*
 * Drives the account registration form: it shows a fixed info text, clears the three inputs on
 * each refresh, and on send checks them locally before running a create-user command. Only one
 * validation message is shown, the first that applies. On success it saves the resulting auth
 * credentials as the authorized account, clears the guest entry and returns to the previous form.
 */
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Login;
using Assets.Model.Network.AuthServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Forms.Authorization
{
    public class RegistrationContext : FormContext
    {
        public readonly StringProperty EMail = new StringProperty();
        public readonly StringProperty Password = new StringProperty();
        public readonly StringProperty ConfirmPassword = new StringProperty();
        public readonly StringProperty Description = new StringProperty();

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-registration-header");
            // The description joins the general info and the password rule text with a newline, so
            // the rules are visible before any error.
            Description.Set(string.Format("{0}\n{1}", Localizer.Instance.Localize("forms-registration-info"),
                Localizer.Instance.Localize("forms-registration-errorInvalidPass")));
        }

        protected override void Refresh(UserReadContext user)
        {
            // All three inputs reset on every refresh, including the confirmation.
            EMail.Set(string.Empty);
            Password.Set(string.Empty);
            ConfirmPassword.Set(string.Empty);
        }

        public void OnSend()
        {
            string message = null;
            // Checks run top to bottom: empty email, malformed email, an empty password or
            // confirmation, mismatch, then the password pattern. Each password error has the
            // password rule text appended after a newline.
            if (string.IsNullOrEmpty(EMail.Value))
                message = Localizer.Instance.Localize("forms-registration-errorEmptyEmail");
            else if (!AuthenticateCmd.EmailRegex.IsMatch(EMail.Value))
                message = Localizer.Instance.Localize("forms-registration-errorNotValidEmail");
            else if (string.IsNullOrEmpty(Password.Value) || string.IsNullOrEmpty(ConfirmPassword.Value))
                message = string.Format("{0}\n{1}", Localizer.Instance.Localize("forms-registration-errorEmptyPass"),
                    Localizer.Instance.Localize("forms-registration-errorInvalidPass"));
            else if (Password.Value != ConfirmPassword.Value)
                message = string.Format("{0}\n{1}", Localizer.Instance.Localize("forms-registration-errorNotSamePass"),
                    Localizer.Instance.Localize("forms-registration-errorInvalidPass"));
            else if (!AuthenticateCmd.PasswordRegex.IsMatch(Password.Value))
                message = string.Format("{0}\n{1}", Localizer.Instance.Localize("forms-registration-errorInvalidPass"),
                    Localizer.Instance.Localize("forms-registration-errorInvalidPass"));

            if (!string.IsNullOrEmpty(message))
            {
                AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Ok);
                return;
            }

            // The password is passed as typed; nothing here hashes it.
            new CreateGlobalUserCmd(EMail.Value, Password.Value)
                .IfOk(cmd =>
                    {
                        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-registration-success"),
                            DialogResult.Ok);
                        // The credentials saved here are read from the shared auth settings after
                        // the command succeeds.
                        AuthenticateUtils.SaveCredentials(AuthenticateUtils.AccountType.Authorized,
                            AppModel.Settings.AuthServer.Credentials);
                        AuthenticateUtils.SaveCredentials(AuthenticateUtils.AccountType.Guest, null);
                        AppViewModel.Forms.OpenPrevious();
                    })
                .Execute();
        }
    }
}
