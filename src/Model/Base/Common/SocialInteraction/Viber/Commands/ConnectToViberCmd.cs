/*
 * Asks the auth server to bind a Viber user to the signed-in account, sending the account
 * credentials, the Viber session's user id and access token, and the incognito flag. Request and
 * response go through the AuthCmd base, and OnOk handles the answer: unless it carries an error,
 * the Viber user id is recorded on the current account.
 */
using Assets.Build;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Common.Settings;
using Assets.Model.Gameplay.Login;
using Assets.Model.Network.AuthServer;
using Assets.Serialization;

namespace Assets.Model.Base.Common.SocialInteraction.Viber.Commands
{
    /// <summary>
    /// Binds the signed-in account to the Viber user logged in now, like ConnectFacebookCmd; a
    /// refusal (the Viber id is bound to another account) comes back as Output.Error.
    /// </summary>
    public class ConnectToViberCmd : AuthCmd<ConnectToViberCmd.Input, ConnectToViberCmd.Output>
    {
        public ConnectToViberCmd(string knownSocialId, bool incognitoMode)
        {
            // The result is nullable: when knownSocialId yields an id, it is sent as the account
            // already bound; otherwise ReconnectData stays null.
            var socialIdForReconnect = GameServerCredentials.TryGetSocialIdFromString(knownSocialId);

            Init("ConnectToViber", new Input
            {
                AppId = BuildSettings.ApplicationId,
                Credentials = AppModel.Settings.AuthServer.Credentials,
                ViberCredentials = AppModel.Social.Viber.CreateCredentials(),
                IncognitoMode = incognitoMode,
                ReconnectData = socialIdForReconnect.HasValue ? new FacebookAccountReconnectData {KnownBoundUserId = socialIdForReconnect.Value} : null
            });
        }

        public Output Dto
        {
            get { return Response.Dto; }
        }

        protected override void OnOk()
        {
            // A refused binding leaves the stored account unchanged, and callers read the error
            // through Dto.
            if (Response.Dto.Error != null)
            {
                return;
            }

            // Uses the credentials that were sent, which are null when no Viber login existed, and
            // stores only the user id, not the access token.
            var viberCredentials = Request.Dto.ViberCredentials;
            AppModel.Auth.UpdateCurrent(user => user.ViberCredentials = new ViberCredentials {UserId = viberCredentials == null ? null : viberCredentials.UserId});
        }

        public class Input
        {
            [Json("g")] public int AppId;
            [Json("i")] public AuthServerUserCredentials Credentials;
            [Json("v")] public ViberCredentials ViberCredentials;
            [Json("r")] public FacebookAccountReconnectData ReconnectData;
            [Json("p")] public bool IncognitoMode;
        }

        public class ConnectViberAccountError
        {
            [Json("i")] public long UserId;
            [Json("e")] public bool BoundToGlobalId;
            [Json("f")] public bool BoundToFacebookId;
            [Json("c")] public int Code;
        }

        public class Output
        {
            [Json("e")] public ConnectViberAccountError Error;
        }
    }
}
