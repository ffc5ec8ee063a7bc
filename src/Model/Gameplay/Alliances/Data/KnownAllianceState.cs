/*
 * Three state records for a known alliance relation: initiating (type, optional date, cancelling
 * flag), active (type, optional activation date) and terminating (date, terminator alliance id,
 * confirmed and cancelling flags).
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data
{
	public class KnownAllianceStateInitiating
	{
		[Json("t")] public KnownAllianceType Type;
		[Json("d")] public DateTime? InitiatedDate;
		[Json("c")] public bool Cancelling;

		public KnownAllianceStateInitiating() {}
	}

	public class KnownAllianceStateActive
	{
		[Json("t")] public KnownAllianceType Type;
		[Json("d")] public DateTime? ActivatedDate;

		public KnownAllianceStateActive() {}
	}

	public class KnownAllianceStateTerminating
	{
		[Json("d")] public DateTime TerminationDate;
		[Json("t")] public long TerminatorAllianceId;
		[Json("c")] public bool Confirmed;
		[Json("b")] public bool Cancelling;

		public KnownAllianceStateTerminating() {}
	}
}
