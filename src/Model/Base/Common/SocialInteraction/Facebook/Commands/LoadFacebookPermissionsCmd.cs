/*
 * Reads the granted permissions from /me/permissions, hands them to the app's Facebook model and
 * reports OK with the parser's message in Dto. The SDK must be initialized. Exceptions thrown
 * while sending the request store their message in Dto and report an error.
 */
using System;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Network.GameServer;
using Facebook.Unity;
using LogManager = Assets.Model.Common.Logging.LogManager;
using Assets.Model.Common.SocialInteraction.Facebook;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook.Commands
{
	public class LoadFacebookPermissionsCmd : WrapperCmd<string>
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		public LoadFacebookPermissionsCmd() : base("LoadFacebookPermissionsCmd")
		{}

		public override void Execute()
		{
			Notifier.OnStarting();

			if (!FB.IsInitialized)
			{
				Notifier.OnError();
				Notifier.OnFinished();
				return;
			}

			Log.Info("Call LoadPermissions");
			try
			{
				FB.API("/me/permissions", HttpMethod.GET, delegate(IGraphResult result)
				{
					FacebookManager.ProcessApiResponce<FacebookPermissions>(result, "LoadPermissions", (success, permissions, message) =>
					{
						// The success flag is not read, so once a Graph response arrives this path
						// always reports OK and stores whatever the parser returned.
						AppModel.Social.Facebook.SetPermissions(permissions);
						Dto = message;
						Notifier.OnOk();
						Notifier.OnFinished();
					});
				}, null);
			}
			catch (Exception e)
			{
				Dto = e.Message;
				Log.Error("Failed to load permissions", e);
				Notifier.OnError();
				Notifier.OnFinished();
			}
		}
	}
}
