namespace Assets.Model.Base.Gameplay.Login
{
	using System;
	using System.Reflection;
	using System.Text.RegularExpressions;
	using Common;
	using Common.Logging;
	using Common.Settings;
	using Assets.Build;
	using Gameplay.Static;
	using Assets.Serialization;
	using Network.AuthServer;
	using Network.GameServer.Dto;
	using Assets.Model.Gameplay.Users.Data;
	using ViewModel.Base;

	public class AuthenticateCmd
		: AuthCmd<AuthenticateCmd.Input, AuthenticateCmd.Output>
	{
		readonly bool _forceLogin;

		public AuthenticateCmd(FacebookCredentials fbCredentials = null, bool forceLogin = false, string knownManifestCache = null)
		{
			var dtoRequest = new Input
			{
				AppId = BuildSettings.ApplicationId,
				Locale = AppModel.Settings.GetDeviceLocale().TwoLetterISOLanguageName,
				ClientData = AuthenticateUtils.LoadClientData(),
				DeviceData = AppModel.Settings.Device,
				UserCredentials = AppModel.Settings.AuthServer.Credentials,
				IsTokenSetted = !string.IsNullOrEmpty(AppModel.Settings.Device.PushNotificationsToken),
				FacebookCredentials = fbCredentials,
				KnownManifestHash = knownManifestCache
			};
			_forceLogin = forceLogin;

			Init("Authenticate", dtoRequest);
		}

        protected override bool OnStarting()
        {
            Log.InfoFormat("Authenticate by {0}", Request.Url);
            return false;
        }

        protected override void OnOk()
		{
            if (Response.Dto.IsPartialResponse)
            {
                return;
            }

            AppModel.Settings.AuthServer.Update(Response.Dto);

			var credentials = AppModel.Settings.AuthServer.Credentials;
			if (!_forceLogin)
			{
				var type = credentials.IsGuest ? AuthenticateUtils.AccountType.Guest : AuthenticateUtils.AccountType.Authorized;
				AuthenticateUtils.SaveCredentials(type, credentials);
			}
			var clientData = AuthenticateUtils.PushCredentialsToClientData(Request.Dto.ClientData, credentials);
			AuthenticateUtils.SaveClientData(clientData);
		}

        protected override void OnError(FaultDto faultDto)
        {
            Log.WarnFormat("{0}: ERROR, FaultDto - {1}", Request.Tag, Response.FaultDto.ToString());
        }

        public class Input
		{
			[Json("g")]
			public int AppId;
			[Json("i")]
			public AuthServerUserCredentials UserCredentials;
			[Json("l")]
			public string Locale;
			[Json("d")]
			public ClientData ClientData;
			[Json("dd")]
			public DeviceData DeviceData;
            [JsonSkip]
            public bool IsTokenSetted;

            [Json("fb")]
			public FacebookCredentials FacebookCredentials;

			[Json("kh")]
			public string KnownManifestHash;

		}

		public class NotificationOptions
		{
			[Json("t")]
			public string PushNotificationsToken;
		}

		public class AuthenticationHint
		{
			[Json("e")]
			public string Email;
		}

		public class Output
		{
            [Json("i")]
            public long SocialId;
            
            [Json("sd")]
			public UserSocialData SocialData;

			[Json("c")]
			public int CurrentClusterId;

			[Json("gc")]
			public System.Collections.Generic.List<GameCluster> Clusters;

			[Json("a")]
			public string GameAuthKey;

			[Json("s")]
			public string GameAuthSeed;

			[Json("n")]
			public string AuthSecurityKey;

			[Json("as")]
			public AuthenticationScheme AuthScheme;

			[Json("bm")]
			public Bundles.Manifest BundleManifest;

			[Json("nm")]
			public Bundles.ManifestDto BundleManifestDto;

			[Json("h")]
			public AuthenticationHint PartialAuthenticationHint;

			public bool IsPartialResponse
			{
				get
				{
					return PartialAuthenticationHint != null;
				}
			}
		}

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public static readonly Regex EmailRegex
			= new Regex("^(.+\\@.+\\..+)?$", RegexOptions.IgnoreCase);

		public static readonly Regex PasswordRegex
			= new Regex("^((?!.*[\\u0022\\u0027\\u003C\\u003E])[\\u0021-\\u007E]{6,40})?$", RegexOptions.IgnoreCase);
	}
}
