/*
 * Serialized record of a received free gift: sender social id, resources, request id, bonus flag,
 * and its creation date both as text and as DateTime.
 */
using System;

using Assets.Model.Gameplay.Common;
using Assets.Serialization;


namespace Assets.Model.Gameplay.Misc.FreeGifts
{
	public class FreeGift
	{
		[Json("f")] public string FromSocialId;
		[Json("r")] public Resources Resources;
		[Json("i")] public string SocialRequestId;
		[Json("t")] public string DateCreated;
		[Json("b")] public bool Bonus;
		[Json("dt")] public DateTime DateCreatedRaw;
	}
}
