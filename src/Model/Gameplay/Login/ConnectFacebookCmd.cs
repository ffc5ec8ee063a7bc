/*
 * Binds a Facebook account to the current auth-server user. The request carries the app id, the
 * current auth credentials, the Facebook credentials and an incognito flag, plus reconnect data
 * when a known social id parses. On success without an error in the response, the Facebook user id
 * is recorded on the current auth user. It is also recorded on AppModel.Settings.SocialUser when
 * that is set.
 */
using System;
using Assets.Build;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Common.Settings;
using Assets.Model.Network.AuthServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Login
{
    public class ConnectFacebookCmd : AuthCmd<ConnectFacebookCmd.Input, ConnectFacebookCmd.Output>
    {

        public ConnectFacebookCmd(FacebookCredentials fbFacebookCredentials, string knownSocialId = null, bool incognitoMode = true)
        {
            // Has a value only when knownSocialId parses; otherwise ReconnectData is left null.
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

        /// <summary>
        /// Binds the Facebook user logged in now.
        /// </summary>
        public ConnectFacebookCmd(string knownSocialId = null, bool incognitoMode = true)
            : this(AppModel.Social.Facebook.CreateCredentials(), knownSocialId, incognitoMode)
        {
        }

        public Output Dto
        {
            get { return Response.Dto; }
        }

        protected override void OnOk()
        {
            // A server-side refusal comes back inside an ok response, so when Error is set neither
            // the auth user nor SocialUser is changed.
            if(Response.Dto.Error != null)   return; 
            var fbCredentials = Request.Dto.FacebookCredentials;
            // Only UserId is kept; the access token and inviter id sent in the request are not
            // stored on the user.
            AppModel.Auth.UpdateCurrent(user => user.FacebookCredentials = new FacebookCredentials { UserId = fbCredentials == null ? null : fbCredentials.UserId });
            // SocialUser is null until LoginCmd has authenticated, and then only the auth user is
            // updated.
            if(AppModel.Settings.SocialUser == null)   return;
            AppModel.Settings.SocialUser.FacebookUserId = fbCredentials == null ? null : fbCredentials.UserId;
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

        /// <summary>
        /// Returned in Output.Error when the binding is refused; the Json attributes give each
        /// field's short wire key.
        /// </summary>
        public class ConnectFbAccountError
        {
            [Json("i")] 
            public long UserId;
            [Json("e")]
            public bool BoundToGlobalId;
            [Json("v")]
            public bool BoundToViber;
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
