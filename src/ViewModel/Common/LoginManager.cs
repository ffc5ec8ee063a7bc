using System;
using Assets.Model;
using Assets.Model.Gameplay.Login;
using Assets.ViewModel.Base.Common.Login;

namespace Assets.ViewModel.Common
{
	/// <summary>
	/// Carries a login chosen on a screen into the model's login: the auth option (by name) and
	/// the explicit account or cluster go into the auth settings, then the app restarts, or the
	/// login started from the intro scene goes on.
	/// </summary>
	public class LoginManager
	{
		public void RequestRestart(LoginParams loginParams)
		{
			Apply(loginParams);
			AppViewModel.Restart();
		}

		public void ContinueLogin(LoginParams loginParams)
		{
			Apply(loginParams);
			AppViewModel.ExecuteLoginCmd();
		}

		private static void Apply(LoginParams loginParams)
		{
			AuthenticateUtils.AuthOption option;
			AuthenticateUtils.Option = Enum.TryParse(loginParams.Option.ToString(), out option)
				? option
				: AuthenticateUtils.AuthOption.Default;

			var login = loginParams.ExplicitLogin;
			if (login == null)
				return;
			var auth = AppModel.Settings.AuthServer;
			if (login.GlobalCredentials != null)
				auth.Credentials = new AuthServerUserCredentials
				{
					Email = login.GlobalCredentials.Email,
					Password = login.GlobalCredentials.Password
				};
			else if (login.NewGuest)
				auth.Credentials = new AuthServerUserCredentials();
			else if (login.ClusterId != null)
				auth.Credentials = DeviceAccount(login.ClusterId.Value) ?? auth.Credentials ?? new AuthServerUserCredentials();
			else if (auth.Credentials == null)
				auth.Credentials = new AuthServerUserCredentials();
			if (login.ClusterId != null)
				auth.Credentials.ClusterId = login.ClusterId;
		}

		/// <summary>
		/// Continuing on a cluster resumes this device's account there (the bound one before the
		/// guest, as the login popup shows it), with the credentials the client data keeps for it.
		/// </summary>
		private static AuthServerUserCredentials DeviceAccount(int clusterId)
		{
			var user = AppModel.Auth.GetDeviceUser(clusterId);
			var data = AuthenticateUtils.LoadClientData();
			return user == null || data == null || data.Accounts == null ? null : data.Accounts.Find(a => a.SocialId == user.Credentials.Id);
		}
	}
}
