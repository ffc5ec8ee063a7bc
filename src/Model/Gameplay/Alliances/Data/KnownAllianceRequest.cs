/*
 * An incoming request identified by FromAllianceId, with its type and date; the wrapper looks
 * requests up and removes them by that id.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data
{
	public class KnownAllianceRequest
	{
		[Json("a")] public long FromAllianceId;
		[Json("t")] public KnownAllianceType Type;
		[Json("d")] public DateTime Date;

		public KnownAllianceRequest() { }
	}
}
