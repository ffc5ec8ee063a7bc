/*
 * Sends the app id and the stored auth credentials as a Logoff request. The local
 * AppModel.Auth.Logoff is called only from OnOk, after the server reports success, so the
 * credentials used in the request are read before any local sign-out.
 */
using Assets.Build;
using Assets.Model.Gameplay.Login;
using Assets.Model.Network.AuthServer;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Login.Commands
{
    /// <summary>
    /// Ends the signed-in account's auth session; the account stays known to this device.
    /// </summary>
    public class LogoffCmd : AuthCmd<LogoffCmd.Input, Void>
    {
        public LogoffCmd()
        {
            Init("Logoff", new Input
            {
                AppId = BuildSettings.ApplicationId,
                Credentials = AppModel.Settings.AuthServer.Credentials
            });
        }

        protected override void OnOk()
        {
            AppModel.Auth.Logoff();
        }

        public class Input
        {
            [Json("g")] public int AppId;
            [Json("i")] public AuthServerUserCredentials Credentials;
        }
    }
}
