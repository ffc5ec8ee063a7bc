using Assets.Build;
using Assets.Model.Gameplay.Login;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Network.AuthServer;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook.Commands
{
    /// <summary>
    /// Stores the user's social profile (name, photo, gender, profile link, e-mail) on the auth
    /// server under the user's credentials.
    /// </summary>
    public class UpdateSocialDataCmd : AuthCmd<UpdateSocialDataCmd.Input, Void>
    {
        public UpdateSocialDataCmd(UserSocialData socialData)
        {
            Init("UpdateSocialData", new Input
            {
                AppId = BuildSettings.ApplicationId,
                UserCredentials = AppModel.Settings.AuthServer.Credentials,
                SocialData = socialData
            });
        }

        protected override void OnOk()
        {
        }

        public class Input
        {
            [Json("g")] public int AppId;
            [Json("i")] public AuthServerUserCredentials UserCredentials;
            [Json("s")] public UserSocialData SocialData;
        }
    }
}
