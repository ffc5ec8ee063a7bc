/*
 * Collects the social ids of Facebook friends that have one and sends them to the server through
 * SetFriendUserIdsCmd, passing its outcome on. The command fails early when the app is inactive,
 * when the friends list is null or when no friend has an id.
 */
using System.Linq;
using Assets.Build;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Network.AuthServer;
using Assets.Model.Network.GameServer;
using Facebook.Unity;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook.Commands
{
	public class SendFacebookFriendsCmd : WrapperCmd<string>
	{
		public SendFacebookFriendsCmd() : base("SendFacebookFriendsCmd")
		{}

		public override void Execute()
		{
			Notifier.OnStarting();

			if (!AppModel.IsActive)
			{
				Notifier.OnError();
				Notifier.OnFinished();
				return;
			}

			if (AppModel.Social.Facebook.Friends == null)
			{
				Notifier.OnError();
				Notifier.OnFinished();
				return;
			}

			// Example: friends with ids [a, null, b] give [a, b]. If every id is null, the empty
			// list triggers the error below.
			var ids = (from f 
				in AppModel.Social.Facebook.Friends 
				where f.SocialId != null 
				select f.SocialId).ToList();

			if (ids.Count == 0)
			{
				Notifier.OnError();
				Notifier.OnFinished();
				return;
			}

			var cmd = new SetFriendUserIdsCmd(ids);
			cmd.IfOk(Notifier.OnOk)
				.IfError(Notifier.OnError)
				.IfFinished(Notifier.OnFinished)
				.Execute();
		}
	}
}
