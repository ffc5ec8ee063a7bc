/*
 * Logs out of the Facebook SDK and resets the app's Facebook state. When no session exists, the
 * command just reports an error. Otherwise the stored Facebook data is cleared and the state is
 * marked logged out, whether or not FB.LogOut threw. Finished is raised at the end of both paths.
 */
using System.Reflection;
using Assets.Dependencies.Logging;
using Facebook.Unity;
using Assets.Model.Network.GameServer;
using LogManager = Assets.Model.Common.Logging.LogManager;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook.Commands
{
	public class FacebookLogoutCmd : WrapperCmd<string>
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		public FacebookLogoutCmd() : base("FacebookLogoutCmd")
		{}

		public override void Execute()
		{
			Notifier.OnStarting();

			if (!FB.IsLoggedIn)
			{
				Notifier.OnError();
			}
			else
			{
				Log.Info("Call logout");
				bool success;
				try
				{
					FB.LogOut();
					success = true;
				}
				catch (System.Exception e)
				{
					Log.Error("Failed to logout", e);
					Dto = e.ToString();
					success = false;
				}

				// This cleanup runs even after a failed LogOut, so the app never keeps stale
				// Facebook data.
				AppModel.Social.Facebook.Clear();
				AppModel.Social.Facebook.SetLoginState(false);

				if (success)
				{
					Notifier.OnOk();
				}
				else
				{
					Notifier.OnError();
				}
			}

			Notifier.OnFinished();
		}
	}
}
