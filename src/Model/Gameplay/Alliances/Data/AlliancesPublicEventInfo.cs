/*
 * Describes one public event between two alliances: relation type, start and optional finish date,
 * statistics values, each side's scores, and SearchScores.
 */
using System;
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data
{
	public class AlliancesPublicEventInfo
	{
		[Json("t")] public KnownAllianceType RelationsType;
		[Json("s")] public DateTime StartDate;
		[Json("f")] public DateTime? FinishDate;
		[Json("v")] public List<EventStatisticsValue> Values;
		[Json("o")] public double FirstAllianceScores;
		[Json("d")] public double SecondAllianceScores;
		[Json("r")] public long SearchScores;
		public AlliancesPublicEventInfo() {}
	}
}
