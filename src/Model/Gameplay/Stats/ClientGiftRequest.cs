/*
 * A serializable gift request that InitializeGiftsCmd sends, with sender, request id, creation
 * time and sender social id.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Stats
{
	public class ClientGiftRequest
	{
		[Json("f")]
		public string From;

		[Json("r")]
		public string RequestId;

		[Json("d")]
		public string CreatedTime;

		[Json("s")]
		public string FromSocialId;
	}
}
