/*
 * Initializes the Facebook SDK and passes completion on to waiting callbacks. Execute reports an
 * error when the SDK is already initialized or Facebook cannot be used. Otherwise the FB.Init
 * callback marks Facebook usable, syncs the login state, runs every callback gathered through
 * Subscribe and then reports OK.
 */
using System;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Network.GameServer;
using Facebook.Unity;
using LogManager = Assets.Model.Common.Logging.LogManager;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook.Commands
{
	public class InitFacebookCmd : WrapperCmd<string>
	{
		/// <summary>
		/// A static multicast delegate shared by all instances. Nothing in this class removes
		/// subscribers, so they stay attached after they run.
		/// </summary>
		private static Action _initCallbacks;

		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		public InitFacebookCmd() : base("InitFacebookCmd")
		{}

		public override void Execute()
		{
			Notifier.OnStarting();

			// The already-initialized case needs no init here, because FacebookWrapperCmd runs its
			// work directly in that state.
			if (FB.IsInitialized || !AppModel.Social.Facebook.CanUseFacebook())
			{
				Notifier.OnError();
				Notifier.OnFinished();
				return;
			}

			Log.Info("Call init");
			try
			{
				FB.Init(delegate
				{
					AppModel.Social.Facebook.CanUse = true;
					AppModel.Social.Facebook.SetLoginState(FB.IsLoggedIn);
					Log.InfoFormat("Successfully inited [LoggedIn={0}]", FB.IsLoggedIn);

					OnInit();
					Notifier.OnOk();
					Notifier.OnFinished();
				}, null, null);
			}
			catch (Exception e)
			{
				Log.Error("Failed to init", e);
				Dto = e.ToString();
				Notifier.OnError();
				Notifier.OnFinished();
			}
		}

		public static void Subscribe(Action callback)
		{
			_initCallbacks += callback;
		}

		protected static void OnInit()
		{
			if (_initCallbacks != null)
			{
				_initCallbacks();
			}
		}
	}
}
