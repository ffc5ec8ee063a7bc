/*
 * Requests extra read permissions by running the SDK's read-permission login again, then reloads
 * the granted list so the app's model shows what the user accepted. The SDK must be initialized
 * and the list must not be null. An SDK error fills Dto and reports an error. Otherwise a
 * LoadFacebookPermissionsCmd is chained, and its Ok, Error and Finished events pass to this
 * command, so it finishes only when the reload does.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Network.GameServer;
using Facebook.Unity;
using LogManager = Assets.Model.Common.Logging.LogManager;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook.Commands
{
	public class RequestFacebookAdditionalPermissionsCmd : WrapperCmd<string>
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
		private readonly IEnumerable<string> _permissons;

		public RequestFacebookAdditionalPermissionsCmd(IEnumerable<string> permissons) : base("RequestFacebookAdditionalPermissionsCmd")
		{
			_permissons = permissons;
		}

		public override void Execute()
		{
			Notifier.OnStarting();

			if (!FB.IsInitialized)
			{
				Notifier.OnError();
				Notifier.OnFinished();
				return;
			}

			Log.InfoFormat("Request additional permission: [{0}]", _permissons);

			// The null check comes after logging, so a null list still produces a log line before
			// the error.
			if (_permissons == null)
			{
				Notifier.OnError();
				Notifier.OnFinished();
				return;
			}

			try
			{
				FB.LogInWithReadPermissions(_permissons, delegate (ILoginResult result)
				{
					// Only Error is checked, so any result without error, whether cancelled or
					// not, goes on to the reload.
					if (result.Error != null)
					{
						Dto = result.Error;
						Log.WarnFormat("Request permission finished with error: [{0}]", result.Error);
						Notifier.OnError();
						Notifier.OnFinished();
					}
					else
					{
						Log.Info("Request permission finished without errors");
						var loadPermissionsCmd = new LoadFacebookPermissionsCmd();
						// Each event passes straight through, so this command's final state is the
						// reload's state.
						loadPermissionsCmd
						.IfOk(c => Notifier.OnOk())
						.IfError(c => Notifier.OnError())
						.IfFinished(c => Notifier.OnFinished())
						.Execute();
					}
				});
			}
			catch (Exception e)
			{
				Dto = e.Message;
				Log.Error("Failed to request additional permission", e);
				Notifier.OnError();
				Notifier.OnFinished();
			}
		}
	}
}
