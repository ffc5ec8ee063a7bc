namespace Assets.Model.Base.Gameplay.Login
{
    using System.Reflection;
    using Common.Logging;
    using Assets.Serialization;
    using Network.AuthServer;
    using Network.GameServer;
    using Network.GameServer.Utils;

    public class CreateGlobalUserCmd
        : AuthCmd<CreateGlobalUserCmd.Input, Void>
    {
        public CreateGlobalUserCmd(string email, string pass)
        {
            var dto = new Input
                {
                    SocialId = AppModel.Settings.AuthServer.Credentials.SocialId,
                    AuthSecurityKey = AppModel.Settings.AuthServer.Credentials.AuthSecurityKey,
                    Email = email,
                    Password = SignatureUtils.GetMd5Hash(pass)
                };
            Init("CreateGlobalUser", dto);
        }
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override bool OnStarting()
        {
            Log.InfoFormat("CreateGlobalUser: {0}", Request.Dto.SocialId);
            return false;
        }

        protected override void OnOk()
        {
            AppModel.Settings.AuthServer.Credentials.Update(Request.Dto);
			AppModel.Social.Facebook.TrackingManager.LogCompleteRegistration("plid");
		}

		#region DTO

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

		#endregion
    }
}
