/*
 * Requests a link for an account action (password or email change, forgotten password, invite)
 * from the auth server. The returned string is kept in Link.
 */
using Assets.Model.Network.AuthServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Login
{
    public class GetActionLinkCmd : AuthCmd<GetActionLinkCmd.Input, string>
    {
        private static readonly Assets.Dependencies.Logging.ILog Log = Assets.Model.Common.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public GetActionLinkCmd(LinkAction action)
        {
            var gsCreds = AppModel.Settings.GameServer.Credentials;
            // Uses the Locale from the game server credentials when they are set, and the device
            // locale otherwise.
            var locale = gsCreds != null ? gsCreds.Locale : AppModel.Settings.Device.DeviceLocale;
            var dto = new Input
                          {
                              AppId = Build.BuildSettings.ApplicationId,
                              Action = action,
                              Credentials = AppModel.Settings.AuthServer.Credentials,
                              Locale = locale
                          };
            Init("GetActionLink", dto);
        }

       
        /// <summary>
        /// Null until the command completes ok; it then holds the response string as returned.
        /// </summary>
        public string Link { get; private set; }
        
        protected override bool OnStarting()
        {
            // Logs only the action and the locale, not the credentials in the request.
            Log.InfoFormat("GetActionLinkCmd: {0} {1}", Request.Dto.Action, Request.Dto.Locale);
            return false;
        }

        protected override void OnOk()
        {
            Link = Response.Dto;
            Log.InfoFormat("GetActionLinkCmd: Result link = {0}", Link);
        }

        public enum LinkAction
        {
            ChangePassword = 1,
            ChangeEmail = 2,
            ForgotPassword = 3,
            InviteUser = 4
        }

        public class Input
        {
            [Json("a")]
            public LinkAction Action;
            [Json("g")]
            public int AppId;
            [Json("i")]
            public AuthServerUserCredentials Credentials;
            [Json("c")]
            public string Locale;
        }
    }
}
