/*
 * Serialized free-gift state: pending gifts, social ids sent to today, the count accepted today
 * and a base production rate.
 */
using System.Collections.Generic;

using Assets.Model.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Misc.FreeGifts
{
	public class FreeGiftsInfo
	{
        [Json("g")] public List<FreeGift> Gifts;
		[Json("s")] public List<string> SentToSocialIdsToday;
		[Json("t")] public int AcceptedToday;
		[Json("b")] public Resources BaseProductionRate;
	}
}
