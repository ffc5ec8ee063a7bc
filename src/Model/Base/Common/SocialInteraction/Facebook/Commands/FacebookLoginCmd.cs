/*
 * Runs the Facebook SDK login for a given set of permissions and turns its asynchronous callback
 * into notifier events. Execute picks a read or a publish login from the constructor flag.
 * LogInCallback classifies the result, stores the error text in Dto and updates the app's Facebook
 * login state. It then reports Ok or Error, followed by Finished.
 */
using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Network.GameServer;
using Facebook.Unity;
using LogManager = Assets.Model.Common.Logging.LogManager;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook.Commands
{
	public class FacebookLoginCmd : WrapperCmd<string>
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
		private readonly bool _publishPermission;
		private readonly IEnumerable<string> _permission;

		public FacebookLoginCmd(IEnumerable<string> permission, bool publishPermissions = false) : base("FacebookLoginCmd")
		{
			_publishPermission = publishPermissions;
			_permission = permission;
		}

		public override void Execute()
		{
			Notifier.OnStarting();

			// Without an initialized SDK no login is attempted, and Dto stays unset.
			if (!FB.IsInitialized)
			{
				Notifier.OnError();
				Notifier.OnFinished();
				return;
			}

			try
			{
				Log.InfoFormat("Call login with scope: [{0}]", _permission);
				if (_publishPermission)
				{
					FB.LogInWithPublishPermissions(_permission, LogInCallback);
				}
				else
				{
					FB.LogInWithReadPermissions(_permission, LogInCallback);
				}
			}
			catch (System.Exception e)
			{
				Log.Error("Failed to login", e);
				Dto = e.Message;
				Notifier.OnError();
				Notifier.OnFinished();
			}
		}

		private void LogInCallback(ILoginResult result)
		{
			var success = false;
			var cancelled = false;
			// Order matters: an error wins first, then a missing session, and only then the
			// Cancelled flag. A cancelled result with no session therefore takes the second
			// branch, and the login state is set to false.
			if (result.Error != null)
			{
				Log.WarnFormat("Login failed: [Error={0}]", result.Error);
			}
			else if (!FB.IsLoggedIn)
			{
				Log.Info("Login canceled by user");
			}
			else if (result.Cancelled)
			{
				// This branch is reached only while a session is still active, so the existing
				// login state is left as it is.
				cancelled = true;
			}
			else
			{
				Log.InfoFormat("Login success: [UserId={0}]", AccessToken.CurrentAccessToken.UserId);
				success = true;
			}

			// On success Error is empty, so callers reading Dto get no message.
			Dto = result.Error;

			if (!cancelled)
			{
				AppModel.Social.Facebook.SetLoginState(success);
			}

			if (success)
			{
				Notifier.OnOk();
			}
			else
			{
				Notifier.OnError();
			}

			Notifier.OnFinished();
		}
	}
}
