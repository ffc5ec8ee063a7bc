/*
 * Auth-server command that asks for a confirmation email for the stored auth credentials. The
 * constructor builds the request from settings; success is only logged.
 */
using System.Reflection;
using Assets.Model.Common.Logging;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Network.AuthServer;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Login {
    public class SendConfirmationEmailCmd : AuthCmd<SendConfirmationEmailCmd.Input, string> {
        #region private fields

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
        public SendConfirmationEmailCmd(): base() {
            var credentials = AppModel.Settings.GameServer.Credentials;
            // Uses the game-server credentials' locale when they exist, else the device locale, so
            // it works before the game-server settings are filled.
            var locale = credentials != null ? credentials.Locale : AppModel.Settings.Device.DeviceLocale;
            var dto = new Input {
                AppId = Build.BuildSettings.ApplicationId,
                Credentials = AppModel.Settings.AuthServer.Credentials,
                Locale = locale
            };
            
            Init("SendConfirmationEmail", dto);
        }

        protected override void OnOk() {
            Log.Info("SendConfirmationEmailCmd: Email successfully sent!");
        }

        /// <summary>
        /// Request body serialized under the one-letter JSON keys given.
        /// </summary>
        public class Input {
            [JsonAttribute("g")]
            public int AppId;

            [JsonAttribute("i")]
            public AuthServerUserCredentials Credentials;
            [JsonAttribute("c")]
            public string Locale;
        }
    }
}
