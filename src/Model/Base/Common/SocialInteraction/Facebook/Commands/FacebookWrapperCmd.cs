/*
 * Base class for commands that need the Facebook SDK to be initialized. Execute runs the
 * subclass's DeferredExecute at once when the SDK is ready. Otherwise it queues the method with
 * InitFacebookCmd, which runs it after a successful init.
 */
using System;
using Assets.Dependencies.Logging;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook.Commands
{
	public abstract class FacebookWrapperCmd<TOutput> : WrapperCmd<TOutput>
	{
		protected FacebookWrapperCmd(string commandName) : base(commandName)
		{}

		protected abstract void DeferredExecute();

		protected static void PerformAfterInit(Action callback)
		{
			if (callback == null)
			{
				return;
			}

			if (global::Facebook.Unity.FB.IsInitialized)
			{
				callback();
			}
			else
			{
				// Queued callbacks run only from the success callback of FB.Init inside
				// InitFacebookCmd.
				InitFacebookCmd.Subscribe(callback);
			}
		}

		public override void Execute()
		{
			PerformAfterInit(DeferredExecute);
		}
	}
}
