namespace Assets.Model.Gameplay.Login
{
    using Assets.Build;
    using Assets.Model.Common.Logging;
    using Assets.Dependencies.Logging;
    using Assets.Model.Common.Settings;
    using Assets.Model.Network.AuthServer;
    using Assets.Model.Network.GameServer;
    using Assets.Serialization;
    using System.Reflection;

    public class SendConfirmationEmailCmd : AuthCmd<SendConfirmationEmailCmd.Input, string>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SendConfirmationEmailCmd()
        {
            GameServerCredentials gameServerCredentials = AppModel.Settings.GameServer.Credentials;
            string locale = gameServerCredentials != null
                                ? gameServerCredentials.Locale
                                : AppModel.Settings.Device.DeviceLocale;

            var input = new Input
                {
                    AppId = BuildSettings.ApplicationId,
                    Credentials = AppModel.Settings.AuthServer.Credentials,
                    Locale = locale
                };

            this.Init("SendConfirmationEmail", input);
        }

        protected override void OnOk()
        {
            Log.Info("SendConfirmationEmailCmd: Email successfully sent!");
        }

        public class Input
        {
            [Json("g")]
            public int AppId;

            [Json("i")]
            public AuthServerUserCredentials Credentials;

            [Json("c")]
            public string Locale;
        }
    }
}
