using System;
using Assets.Build;
using Assets.Model.Network.AuthServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Login
{
    public class ConnectFacebookCmd : AuthCmd<ConnectFacebookCmd.Input, ConnectFacebookCmd.Output>
    {

        public ConnectFacebookCmd(FacebookCredentials fbFacebookCredentials)
        {
            var dto = new Input
                          {
                              AppId = BuildSettings.ApplicationId,
                              Credentials = AppModel.Settings.AuthServer.Credentials,
                              FacebookCredentials = fbFacebookCredentials
                          };
            Init("ConnnectToFacebook", dto);
        }

        protected override void OnOk()
        {
            if(Response.Dto.Error != null)   return; 
            if(AppModel.Settings.SocialUser == null)   return;
            AppModel.Settings.SocialUser.FacebookUserId = Request.Dto.FacebookCredentials.UserId;
        }

        public class Input
        {
            [Json("g")] 
            public int AppId;
            [Json("i")]
            public AuthServerUserCredentials Credentials;
            [Json("f")]
            public FacebookCredentials FacebookCredentials;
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
