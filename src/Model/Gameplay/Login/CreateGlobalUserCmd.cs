/*
 * Asks the auth server to create a global user with an email and password for the current auth
 * credentials. On success it passes the request that was sent to Credentials.Update.
 */
using System;
using Assets.Build;
using Assets.Model.Network.AuthServer;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Utils;
using Assets.Serialization;
using Void = Assets.Model.Network.GameServer.Void;

namespace Assets.Model.Gameplay.Login
{
    public class CreateGlobalUserCmd: AuthCmd<CreateGlobalUserCmd.Input, Void>
    {
        /// <summary>
        /// Requires AppModel.Settings.AuthServer.Credentials and pass to be non-null. The password
        /// is sent as pass.GetMd5Hash(), not as typed.
        /// </summary>
        public CreateGlobalUserCmd(string email, string pass)
        {
            Input dto = new Input
                            {
                                SocialId = AppModel.Settings.AuthServer.Credentials.SocialId,
                                AuthSecurityKey = AppModel.Settings.AuthServer.Credentials.AuthSecurityKey,
                                Email = email,
                                Password = pass.GetMd5Hash(), 
                            };
            Init("CreateGlobalUser", dto);
        }

        private static readonly Assets.Dependencies.Logging.ILog Log = Assets.Model.Common.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        protected override bool OnStarting()
        {
            // Only the email is logged; the password hash is kept out of the log.
            Log.InfoFormat("CreateGlobalUser: {0}", Request.Dto.Email);
            return false;
        }

        protected override void OnOk()
        {
            AppModel.Settings.AuthServer.Credentials.Update(Request.Dto);
        }

        public class Input
        {
            [Json("i")]
            public long? SocialId;
            [Json("n")]
            public string AuthSecurityKey;
            [Json("e")] 
            public string Email;
            [Json("p")]
            public string Password;
        }
    }
}
