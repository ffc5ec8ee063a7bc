/*
 * A proposal of one KnownAllianceType together with its date.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data
{
	public class KnownAllianceProposal
	{
		[Json("t")] public KnownAllianceType Type;
		[Json("d")] public DateTime Date;

		public KnownAllianceProposal() { }
	}
}
