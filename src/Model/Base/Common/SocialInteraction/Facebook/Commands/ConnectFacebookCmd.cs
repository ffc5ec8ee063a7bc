/*
 * Asks the game server to bind the signed-in account to the Facebook user now logged in,
 * optionally naming a previously known Facebook id to reconnect, and then updates local settings
 * from the reply. The constructor parses that id and builds the request input once through Init.
 * OnOk changes nothing locally when the reply carries an error. Otherwise it logs a completed
 * registration and, if a social user exists, copies the Facebook id into that user's data.
 */
using Assets.Model.Base.Common.Settings;
using GameServer.Auth;
using Json = Assets.Serialization;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook.Commands
{
	public class ConnectFacebookCmd : BaseAuthExtCmd<ConnectFacebookCmd.Input, ConnectFacebookCmd.Output>
	{
		/// <summary>
		/// When this is non-null in Output, OnOk leaves local state alone and
		/// LoginAndConnectFacebookCmd reports the outcome as NeedsToRebound.
		/// </summary>
		public class ConnectFbAccountError
		{
			[Json.Json("i")]
			public long UserId;

			[Json.Json("e")]
			public bool BoundToGlobalId;

			[Json.Json("v")]
			public bool BoundToViber;

			[Json.Json("c")]
			public int Code;
		}

		public class FbAccountReconnectDto
		{
			[Json.Json("k")]
			public long KnownFbUserId;
		}

		public class Input
		{
			[Json.Json("r")]
			public ConnectFacebookCmd.FbAccountReconnectDto ReconnectData;

			[Json.Json("p")]
			public bool IncognitoMode;
		}

		public class Output 
		{ 
			[Json.Json("e")]
			public ConnectFacebookCmd.ConnectFbAccountError Error; 
		}

		public ConnectFacebookCmd(string knownSocialId = null, bool incognitoMode = true) : base("ConnnectToFacebookEx", true)
		{
			// If the string yields no id, ReconnectData stays null, and OnOk then also leaves
			// IncognitoMode untouched.
			long? reconnectId = GameServerCredentials.TryGetSocialIdFromString(knownSocialId);
			Init(new Input
			{
				ReconnectData = ((!reconnectId.HasValue) ? null : new FbAccountReconnectDto
				{
					KnownFbUserId = reconnectId.Value
				}),
				IncognitoMode = incognitoMode
			});
		}

		protected override void OnOk(Input input, Output output)
		{
			if (output.Error != null)
			{
				return;
			}
			AppModel.Social.Facebook.TrackingManager.LogCompleteRegistration("fb");
			if (AppModel.Settings.SocialUser == null)
			{
				return;
			}
			// The id is read from the request side of the exchange, not from Output.
			AppModel.Settings.SocialUser.Data.FacebookId = Request.Dto.CurrentLoggedFbUser.UserId;
			// The incognito flag is applied only on a reconnect, that is, only when a known id was
			// passed to the constructor.
			if (input.ReconnectData != null)
			{
				AppModel.Settings.SocialUser.Data.IncognitoMode = input.IncognitoMode;
			}
		}
	}
}
