using Assets.Build;
using Assets.Model.Gameplay.Login;
using Assets.Model.Network.AuthServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Facebook
{
    /// <summary>
    /// Asks the auth server for the inviter matching the Facebook credentials. SetInviterCmd reads
    /// the result, so OnOk has nothing to do.
    /// </summary>
    public class SetFacebookInviterCmd : AuthCmd<SetFacebookInviterCmd.Input, SetFacebookInviterCmd.Output>
    {
        public class Input
        {
            [Json("g")]
            public int AppId;

            [Json("i")]
            public AuthServerUserCredentials Credentials;

            [Json("f")]
            public FacebookCredentials FacebookCredentials;
        }

        public class Output
        {
            /// <summary>
            /// Null when no inviter is found. SetInviterCmd treats that as an error.
            /// </summary>
            [Json("i")]
            public long? InviterUserId;
        }

        public SetFacebookInviterCmd(FacebookCredentials credentials)
        {
            // AppId and auth credentials are read when the command is built, not when it runs.
            var input = new Input
                {
                    AppId = BuildSettings.ApplicationId,
                    Credentials = AppModel.Settings.AuthServer.Credentials,
                    FacebookCredentials = credentials
                };

            Init("SetFacebookInviter", input);

        }

        protected override void OnOk()
        {
        }
    }
}
