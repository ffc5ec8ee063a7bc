/*
 * Describes a chat ban for one room. AddedTime is not serialized and records the server time when
 * the object is created.
 */
using System;
using Assets.Serialization;
using Json = Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Chat
{
	public class BanRoomInfo
	{
		[Json.JsonAttribute("r")]
		public string Reason;
		[Json.JsonAttribute("u")]
		public DateTime? BannedUnil;
		[JsonSkip]
		public DateTime AddedTime;

		public BanRoomInfo()
		{
			AddedTime = AppModel.ServerTime.UtcNow;
		}
	}
}
