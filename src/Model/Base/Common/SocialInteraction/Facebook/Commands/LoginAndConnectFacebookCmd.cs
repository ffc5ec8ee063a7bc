/*
 * Logs in to Facebook with profile, friends and email permissions, then uses the account's stored
 * Facebook credentials to choose a branch. With no stored id the command binds the account, with a
 * different id it refuses, and with the same id it accepts. The outcome goes to Result, with
 * Message and ConnectionError where they apply, for callers to read once the notifier finishes.
 * Binding goes through ConnectFacebookCmd, and every branch ends with Finished.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Network.GameServer;
using Assets.Model.Gameplay.Login;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook.Commands
{
	public class LoginAndConnectFacebookCmd : WrapperCmd
	{
		/// <summary>
		/// CanceledRequest covers any failed login, not only a user cancel.
		/// </summary>
		public enum ResultType
		{
			AlreadyBoundToAnotherId,
			AlreadyBoundToThisId,
			SuccessBound,
			NeedsToRebound,
			ConnectionError,
			CanceledRequest
		}

		/// <summary>
		/// Set only in the NeedsToRebound case.
		/// </summary>
		public ConnectFacebookCmd.ConnectFbAccountError ConnectionError;

		public string Message;

		public ResultType Result;

		public LoginAndConnectFacebookCmd() : base("LoginAndConnectFacebookCmd")
		{}

		public override void Execute()
		{
			Notifier.OnStarting();

			var loginCmd = new FacebookLoginCmd(new[]
			{
				"public_profile", "user_friends", "email"
			}, false);
			loginCmd
				.IfOk(cmd =>
				{
					string storedFbUserID = null;
					var currentUser = AppModel.Auth.GetCurrent();
					if (currentUser != null && currentUser.FacebookCredentials != null)
					{
						storedFbUserID = currentUser.FacebookCredentials.UserId;
					}

					// An empty stored id means the account has no Facebook binding yet, so a
					// connect request is started.
					if (string.IsNullOrEmpty(storedFbUserID))
					{
						ConnectAccountWithFacebook();
						AppModel.Social.Facebook.SetLoginState(false);
					}
					else if (!AppModel.Social.Facebook.UserId.Equals(storedFbUserID))
					{
						AppModel.Social.Facebook.SetLoginState(false);
						Message = Localizer.Instance.Localize("forms-settings-profile-accountBoundToOtherFacebook");
						Result = ResultType.AlreadyBoundToAnotherId;
						Notifier.OnError();
						Notifier.OnFinished();
					}
					else
					{
						AppModel.Social.Facebook.SetLoginState(true);
						Result = ResultType.AlreadyBoundToThisId;
						Notifier.OnOk();
						Notifier.OnFinished();
					}
				})
				.IfError(cmd =>
				{
					AppModel.Social.Facebook.SetLoginState(false);
					Result = ResultType.CanceledRequest;
					// This is the login command's Dto, which holds null when the SDK returned no
					// error text.
					Message = cmd.Dto;
					Notifier.OnError();
					Notifier.OnFinished();
				})
				.Execute();
		}

		private void ConnectAccountWithFacebook()
		{
			// Default arguments send no reconnect data, so the server treats this as a fresh
			// binding.
			var connectCmd = new ConnectFacebookCmd();
			connectCmd.IfOk(cmd =>
					{
						var connectionResult = ((ConnectFacebookCmd)cmd).Dto.Error;
						if (connectionResult == null)
						{
							AppModel.Social.Facebook.SetLoginState(true);
							Result = ResultType.SuccessBound;
							Notifier.OnOk();
							Notifier.OnFinished();
						}
						else
						{
							// The server answered but refused the binding. The login state is
							// still set to true, and the refusal is reported as an error.
							AppModel.Social.Facebook.SetLoginState(true);
							Result = ResultType.NeedsToRebound;
							ConnectionError = connectionResult;
							Notifier.OnError();
							Notifier.OnFinished();
						}
					})
				.IfError(_ =>
				{
					// The request itself failed, unlike the refusal handled above.
					AppModel.Social.Facebook.SetLoginState(false);
					Result = ResultType.ConnectionError;
					Notifier.OnError();
					Notifier.OnFinished();
				})
				.Execute();
		}
	}
}
