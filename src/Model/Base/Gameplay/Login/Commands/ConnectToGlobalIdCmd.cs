/*
 * Builds a ConnectToGlobalId request from the app id, the stored auth credentials, the e-mail, an
 * MD5 hash of the password and the incognito flag. Once the server accepts, OnOk writes the e-mail
 * and that hash into the stored credentials. It saves them as the authorized account and clears
 * the saved guest, then marks the current user record as bound.
 */
using Assets.Build;
using Assets.Model.Network.GameServer.Utils;
using Assets.Model.Gameplay.Login;
using Assets.Model.Network.AuthServer;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Login.Commands
{
    /// <summary>
    /// Binds the signed-in account to an existing global account (e-mail and password); from then
    /// on the device signs in with that account's credentials.
    /// </summary>
    public class ConnectToGlobalIdCmd : AuthCmd<ConnectToGlobalIdCmd.Input, Void>
    {
        public ConnectToGlobalIdCmd(string email, string password, bool incognitoMode)
        {
            // Only the MD5 hash of the password goes out, and OnOk later saves that same hash.
            Init("ConnectToGlobalId", new Input
            {
                AppId = BuildSettings.ApplicationId,
                Credentials = AppModel.Settings.AuthServer.Credentials,
                Email = email,
                Password = password.GetMd5Hash(),
                IncognitoMode = incognitoMode
            });
        }

        protected override void OnOk()
        {
            var credentials = AppModel.Settings.AuthServer.Credentials;
            // Without stored credentials nothing is saved, but the user record below is still
            // updated.
            if (credentials != null)
            {
                credentials.Email = Request.Dto.Email;
                credentials.Password = Request.Dto.Password;
                AuthenticateUtils.SaveCredentials(AuthenticateUtils.AccountType.Authorized, credentials);
                AuthenticateUtils.SaveCredentials(AuthenticateUtils.AccountType.Guest, null);
            }

            var email = Request.Dto.Email;
            // The password stays null on the user record; setting GlobalCredentials alone is
            // enough to make DeviceUser.IsGuest false.
            AppModel.Auth.UpdateCurrent(user => user.GlobalCredentials = new GlobalAuthCredentials(email, null));
        }

        public class Input
        {
            [Json("g")] public int AppId;
            [Json("i")] public AuthServerUserCredentials Credentials;
            [Json("e")] public string Email;
            [Json("p")] public string Password;
            [Json("m")] public bool IncognitoMode;
        }
    }
}
