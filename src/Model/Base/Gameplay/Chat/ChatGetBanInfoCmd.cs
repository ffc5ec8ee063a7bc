/*
 * Requests ban info for a set of chat rooms and passes the server's reply to AppModel.Chat.
 */
using Assets.Model.Common.Events;
using Assets.Model.Base.Common.Misc;
using Assets.Model.Network.GameServer;
using Json = Assets.Serialization;
using Assets.Model.Gameplay.Chat;

namespace Assets.Model.Base.Gameplay.Chat
{
	public class ChatGetBanInfoCmd : GameCmd<ChatGetBanInfoCmd.Input, ChatGetBanInfoCmd.Output>
	{
		public class Input
		{
			[Json.JsonAttribute("r")]
			public string[] RoomIds;
		}

		public class Output
		{
			[Json.JsonAttribute("r")]
			public System.Collections.Generic.Dictionary<string, BanRoomInfo> RoomsInfo;
		}

		private readonly string[] _roomIds;

		public ChatGetBanInfoCmd(string[] roomIds)
		{
			_roomIds = roomIds;
			Init("GetBanInfo", new Input { RoomIds = roomIds });
		}

		/// <summary>
		/// Returns false as soon as any room has no cached info or has info older than
		/// ChatManager.BanInfoTimeout. It returns true only when every room's info is fresh, and
		/// also for an empty room list.
		/// </summary>
		protected override bool OnStarting()
		{
			foreach(var roomId in _roomIds)
			{
				BanRoomInfo banInfo = AppModel.Chat.GetBanInfo(roomId);
				if(banInfo == null || banInfo.AddedTime + ChatManager.BanInfoTimeout < AppModel.ServerTime.UtcNow)
				{
					return false;
				}
			}
			return true;
		}

		protected override void OnOk(ChatGetBanInfoCmd.Output result)
		{
			// A null result leaves the cached ban info unchanged.
			if(result == null)
			{
				return;
			}
			AppModel.Chat.UpdateBanInfos(result.RoomsInfo);
		}
	}
}
