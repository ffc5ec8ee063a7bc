/*
 * One record of antigen sent between two towers, with sender and time. SendAntigenCmd appends the
 * server's copy to the source tower's history.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Locations.Towers
{
	public class AntigenTransfer
	{
		[Json("u")] public long UserId;
		[Json("d")] public DateTime Date;
		[Json("a")] public double AntigenSent;
		[Json("s")] public long SourceTowerId;
		[Json("t")] public long TargetTowerId;
	}
}
