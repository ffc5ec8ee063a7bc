namespace Assets.Model.Base.Gameplay.Login
{
    using Common.Settings;
    using Assets.Build;
    using Assets.Serialization;
    using Network.AuthServer;

    public class ConnectFacebookCmd
        : AuthCmd<ConnectFacebookCmd.Input, ConnectFacebookCmd.Output>
    {
        public ConnectFacebookCmd(FacebookCredentials fbFacebookCredentials, string knownSocialId = null, bool incognitoMode = true)
        {
            var socialIdForReconnect = GameServerCredentials.TryGetSocialIdFromString(knownSocialId);

            var dto = new Input
                {
                    AppId = BuildSettings.ApplicationId,
                    Credentials = AppModel.Settings.AuthServer.Credentials,
                    FacebookCredentials = fbFacebookCredentials,
                    IncognitoMode = incognitoMode,
                    ReconnectData = socialIdForReconnect.HasValue ? new FacebookAccountReconnectData { KnownBoundUserId = socialIdForReconnect.Value } : null
                };
            Init("ConnnectToFacebook", dto);
        }

        protected override void OnOk()
        {
            if (Response.Dto.Error != null) return;

            AppModel.Social.Facebook.TrackingManager.LogCompleteRegistration("fb");

            if (AppModel.Settings.SocialUser == null) return;

            AppModel.Settings.SocialUser.Data.FacebookId = Request.Dto.FacebookCredentials.UserId;

            if (Request.Dto.ReconnectData != null)
            {
                AppModel.Settings.SocialUser.Data.IncognitoMode = Request.Dto.IncognitoMode;
            }
        }

        public class Input
        {
            [Json("g")]
            public int AppId;

            [Json("i")]
            public AuthServerUserCredentials Credentials;

            [Json("f")]
            public FacebookCredentials FacebookCredentials;

            [Json("r")]
            public FacebookAccountReconnectData ReconnectData;

            [Json("p")]
            public bool IncognitoMode;
        }

        public class ConnectFbAccountError
        {
            [Json("i")]
            public long UserId;

            [Json("c")]
            public int Code;
        }

        public class Output
        {
            [Json("e")]
            public ConnectFbAccountError Error;
        }
    }
}
