namespace Assets.Model.Base.Gameplay.Login
{
    using System.Reflection;
    using Common.Logging;
    using Assets.Build;
    using Assets.Serialization;
    using Network.AuthServer;
    using Network.GameServer;

    public class GetActionLinkCmd
        : AuthCmd<GetActionLinkCmd.Input, string>
    {
        public GetActionLinkCmd(LinkAction action)
        {
            var dto = new Input
            {
                AppId = BuildSettings.ApplicationId,
                Action = action,
                Credentials = AppModel.Settings.AuthServer.Credentials,
                Locale = AppModel.Settings.GameServer.Credentials != null ? AppModel.Settings.GameServer.Credentials.Locale : AppModel.Settings.Device.DeviceLocale
            };

            Init("GetActionLink", dto);
        }
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string Link { get; private set; }

        protected override bool OnStarting()
        {
            Log.InfoFormat("GetActionLinkCmd: {0}", Request.Dto.Action);
            return false;
        }

		protected override void OnOk()
		{
			Link = Response.Dto;
			Log.InfoFormat("GetActionLinkCmd: Result link = {0}", Link);
		}

		#region DTO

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

		#endregion

		public enum LinkAction
		{
			ChangePassword = 1,
			ChangeEmail,
			ForgotPassword,
			InviteUser
		}
	}
}
