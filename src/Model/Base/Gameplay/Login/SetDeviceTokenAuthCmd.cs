/*
 * Auth-server command that sends the device's push token together with the app id, the device type
 * and the stored auth credentials. LoginCmd runs it after authentication when the auth request did
 * not already carry a token. Start, success and failure are only logged, so a failure does not
 * stop login.
 */
using System.Reflection;
using Assets.Model.Common.Logging;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Network.AuthServer;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Dto;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Login {
    public class SetDeviceTokenAuthCmd : AuthCmd<SetDeviceTokenAuthCmd.Input, Void> {
        #region private fields

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
        public SetDeviceTokenAuthCmd(string token)
            : base() {
            var dto = new Input {
                AppId = Build.BuildSettings.ApplicationId,
                DeviceType = AppModel.Settings.Device.DeviceType,
                DeviceToken = token,
                UserCredentials = AppModel.Settings.AuthServer.Credentials
            };
            
            Init("SetDeviceToken", dto);
        }

        /// <summary>
        /// Logs the token being sent; the false return value is read by the base class.
        /// </summary>
        protected override bool OnStarting() {
            Log.InfoFormat("Sending token: {0}", Request.Dto.DeviceToken);
            return false;
        }

        protected override void OnOk() {
            Log.Info("Token successfully sent");
        }

        /// <summary>
        /// Only logs the fault; nothing is retried.
        /// </summary>
        protected override void OnError(FaultDto faultDto) {
            Log.WarnFormat("{0}: ERROR, FaultDto - {1}", Request.Tag, Response.FaultDto.ToString());
        }

        /// <summary>
        /// Request body; the credentials field holds AppModel.Settings.AuthServer.Credentials as it
        /// was when the command was built.
        /// </summary>
        public class Input {
            [JsonAttribute("g")]
            public int AppId;

            [JsonAttribute("i")]
            public AuthServerUserCredentials UserCredentials;

            [JsonAttribute("d")]
            public DeviceOSId DeviceType;

            [JsonAttribute("t")]
            public string DeviceToken;
        }
    }
}
