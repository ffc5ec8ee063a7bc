/*
 * Relation with one other alliance holding three state objects; the wrapper treats non-null
 * ActiveState as active.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data
{
	public class KnownAlliance
	{
		[Json("a")] public long AllianceId;
		[Json("i")] public KnownAllianceStateInitiating InitiatingState;
		[Json("c")] public KnownAllianceStateActive ActiveState;
		[Json("d")] public KnownAllianceStateTerminating TerminatingState;

		public KnownAlliance() {}
	}
}
