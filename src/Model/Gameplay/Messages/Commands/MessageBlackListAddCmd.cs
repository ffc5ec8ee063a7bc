/*
 * Requests Messages.BlackListAdd for a user id; on an ok reply it adds the id it sent, not the
 * returned value, to the local black list.
 */
using Assets.Model.Network.GameServer;

namespace Assets.Model.Gameplay.Messages.Commands
{
	public class MessageBlackListAddCmd : UserCmd<long, long>
	{
		public MessageBlackListAddCmd(long userId)
		{
			Init("Messages.BlackListAdd", userId);
		}

		protected override void OnOkPartial(long output)
		{
            using (var user = AppModel.EditUser())
            {
                var targetUserId = Request.Value;
                user.Messages.AddToBlackList(targetUserId);
            }
		}
	}
}
