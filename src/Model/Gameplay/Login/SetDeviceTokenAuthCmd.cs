namespace Assets.Model.Gameplay.Login
{
    using Build;
    using Assets.Model.Common.Logging;
    using Assets.Dependencies.Logging;
    using Assets.Model.Common.Settings;
    using Network.AuthServer;
    using Network.GameServer;
    using Network.GameServer.Dto;
    using Serialization;
    using System.Reflection;

    public class SetDeviceTokenAuthCmd : AuthCmd<SetDeviceTokenAuthCmd.Input, Void>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SetDeviceTokenAuthCmd(string token)
        {
            var input = new Input
                {
                    AppId = BuildSettings.ApplicationId,
                    DeviceType = AppModel.Settings.Device.DeviceType,
                    DeviceToken = token,
                    UserCredentials = AppModel.Settings.AuthServer.Credentials
                };

            this.Init("SetDeviceToken", input);
        }

        protected override bool OnStarting()
        {
            Log.InfoFormat("Sending token: {0}", Request.Dto.DeviceToken);
            return false;
        }

        protected override void OnOk()
        {
            Log.Info("Token successfully sent");
        }
 
        protected override void OnError(FaultDto faultDto)
        {
            Log.WarnFormat(
                "{0}: ERROR, FaultDto - {1}",
                Request.Tag,
                Response.FaultDto.ToString());
        }

        public class Input
        {
            [Json("g")]
            public int AppId;

            [Json("i")]
            public AuthServerUserCredentials UserCredentials;

            [Json("d")]
            public DeviceOSId DeviceType;

            [Json("t")]
            public string DeviceToken;
        }
    }
}
