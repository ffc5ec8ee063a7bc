/*
 * Serialized user id paired with an optional edit time.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Misc
{
	public class KnownUser
	{
		[Json("u")] public long UserId;
		[Json("t")] public DateTime? EditTime;
	}
}
