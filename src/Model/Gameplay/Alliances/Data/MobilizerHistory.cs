/*
 * One history entry pairing a user id and a date with a mobilizers count.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data
{
    public class MobilizerHistory
    {
	    [Json("u")] public long UserId;
	    [Json("d")] public DateTime Date;
		[Json("c")] public int MobilizersCount;
	    public MobilizerHistory() { }
    }
}
