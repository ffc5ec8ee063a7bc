/*
 * Authenticates the client with the auth server. The constructor gathers the app id, locale,
 * stored client data, device settings, stored credentials, whether a push token exists, the
 * optional fbCredentials, and credentials from AppModel.Social.Viber. In OnOk, a partial response
 * changes nothing. Otherwise the settings are updated from the output first, then the credentials
 * are read back and passed to AppModel.Auth, and finally both the credentials and the client data
 * are saved.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using Assets.Build;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Common.Settings;
using Assets.Model.Gameplay.Login;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Network.AuthServer;
using Assets.Model.Network.GameServer.Dto;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Login
{
	public class AuthenticateCmd : AuthCmd<AuthenticateCmd.Input, AuthenticateCmd.Output>
	{
		public AuthenticateCmd(FacebookCredentials fbCredentials = null)
		{
			var dto = new Input
			{
				AppId = BuildSettings.ApplicationId,
				Locale = AppModel.Settings.Device.DeviceLocale,
				ClientData = AuthenticateUtils.LoadClientData(),
				DeviceData = AppModel.Settings.Device,
				UserCredentials = AppModel.Settings.AuthServer.Credentials,
				IsTokenSetted = !string.IsNullOrEmpty(AppModel.Settings.Device.PushNotificationsToken),
				FacebookCredentials = fbCredentials,
				ViberCredentials = AppModel.Social.Viber.CreateCredentials()
			};

			Init("Authenticate", dto);
		}

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public static readonly Regex EmailRegex = new Regex("^(.+\\@.+\\..+)?$", RegexOptions.IgnoreCase);
		/// <summary>
		/// Matches the empty string, or 6 to 40 characters from one fixed range that contain none
		/// of the four characters listed in the lookahead.
		/// </summary>
		public static readonly Regex PasswordRegex = new Regex("^((?!.*[\u0022\u0027\u003C\u003E])[\u0021-\u007E]{6,40})?$", RegexOptions.IgnoreCase);

		protected override bool OnStarting()
		{
			Log.InfoFormat("Authenticate by {0}", Request.Url);
			return false;
		}

		protected override void OnOk()
		{
			if (Response.Dto.IsPartialResponse)
				return;

			// Runs before the credentials are read, so they are read only after the settings hold
			// this response.
			AppModel.Settings.AuthServer.Update(Response.Dto);

			var credentials = AppModel.Settings.AuthServer.Credentials;
			AppModel.Auth.Update(Response.Dto, credentials, Request.Dto.ViberCredentials);
			// Guest or authorized depends only on whether an email or password is stored.
			var accountType = credentials.IsGuest ? AuthenticateUtils.AccountType.Guest : AuthenticateUtils.AccountType.Authorized;
			AuthenticateUtils.SaveCredentials(accountType, credentials);
			// Client data is saved with the current credentials pushed into it.
			AuthenticateUtils.SaveClientData(AuthenticateUtils.PushCredentialsToClientData(Request.Dto.ClientData, credentials));
		}

		protected override void OnError(FaultDto faultDto)
		{
			Log.WarnFormat("{0}: ERROR, FaultDto - {1}", Request.Tag, Response.FaultDto.ToString());
		}

		public class Input
		{
			[Json("g")] public int AppId;
			[Json("i")] public AuthServerUserCredentials UserCredentials;
			[Json("l")] public string Locale;
			[Json("d")] public ClientData ClientData;
			[Json("dd")] public DeviceData DeviceData;
			/// <summary>
			/// Not sent to the server. The constructor sets it from whether the device has a push
			/// notifications token.
			/// </summary>
			[JsonSkip] 	public bool IsTokenSetted;
			[Json("fb")] public FacebookCredentials FacebookCredentials;
			// The key is this build's choice (no copy holds it); null unless logged in to Viber.
			[Json("vb")] public Base.Gameplay.Login.ViberCredentials ViberCredentials;
		}

		public class NotificationOptions
		{
			[Json("t")] public string PushNotificationsToken;
		}

		public class AuthenticationHint
		{
			[Json("e")] public string Email;
		}

		public class Output
		{
			[Json("i")] public long SocialId;
			[Json("sd")] public UserSocialData SocialData;
			[Json("fb")] public string FacebookUserId;

			[Json("c")] public int CurrentClusterId;
			[Json("gc")] public List<GameCluster> Clusters;

			[Json("a")] public string GameAuthKey;
			[Json("s")] public string GameAuthSeed;

			[Json("n")] public string AuthSecurityKey;
			[Json("bm")] public UnityBundleManifest BundleManifest;
			/// <summary>
			/// Present only in a partial response, which OnOk ignores.
			/// </summary>
			[Json("h")] public AuthenticationHint PartialAuthenticationHint;

			public bool IsPartialResponse
			{
				get
				{
					return PartialAuthenticationHint != null;
				}
			}
		}
	}
}
