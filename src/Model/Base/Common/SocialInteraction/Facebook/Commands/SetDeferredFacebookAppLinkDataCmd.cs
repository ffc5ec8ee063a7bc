/*
 * Fetches deferred app link data from the mobile SDK once Facebook is initialized, because the
 * base class delays DeferredExecute until then. The result is exposed as Dto. OnStarting fires
 * only when DeferredExecute runs, so no events are raised before init.
 */
using System;
using System.Reflection;
using Assets.Dependencies.Logging;
using Facebook.Unity;
using LogManager = Assets.Model.Common.Logging.LogManager;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook.Commands
{
	public class SetDeferredFacebookAppLinkDataCmd : FacebookWrapperCmd<IAppLinkResult>
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		public SetDeferredFacebookAppLinkDataCmd() : base("SetDeferredFacebookAppLinkData")
		{}

		protected override void DeferredExecute()
		{
			Notifier.OnStarting();
			try
			{
				FB.Mobile.FetchDeferredAppLinkData(OnFbCommandFinish);
			}
			catch (Exception e)
			{
				Log.Error("Failed to set deferred app link data", e);
				Notifier.OnError();
				Notifier.OnFinished();
			}
		}

		/// <summary>
		/// Every callback is reported as OK, and the result's content is not checked here.
		/// </summary>
		private void OnFbCommandFinish(IAppLinkResult result)
		{
			Dto = result;
			Notifier.OnOk();
			Notifier.OnFinished();
		}
	}
}
