/*
 * Requests Messages.BlackListRemove for a user id; on an ok reply the id it sent is removed from
 * the local black list.
 */
using Assets.Model.Network.GameServer;

namespace Assets.Model.Gameplay.Messages.Commands
{
	public class MessageBlackListRemoveCmd : UserCmd<long, long>
	{
		public MessageBlackListRemoveCmd(long userId)
		{
			Init("Messages.BlackListRemove", userId);
		}

		protected override void OnOkPartial(long output)
		{
			using (var user = AppModel.EditUser())
			{
				var targetUserId = Request.Value;
			    user.Messages.RemoveFromBlackList(targetUserId);
			}
		}
	}
}
