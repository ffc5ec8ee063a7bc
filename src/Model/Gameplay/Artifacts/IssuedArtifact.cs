/*
 * Records one issued artifact: its date, type id, issue source and optional losses points.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Artifacts
{
	public class IssuedArtifact
	{
		[Json("d")] public DateTime Date;
		[Json("i")] public int TypeId;
		[Json("p")] public double? LossesPoints;
		[Json("s")] public ArtifactIssueSource Source;

		// ReSharper disable once UnusedMember.Global
		public IssuedArtifact()
		{
		}
	}
}
