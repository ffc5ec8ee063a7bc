/*
 * Describes PvP quest completion as points gathered, the user's league and a list of point
 * thresholds, each with its bonuses.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using LsJson = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
	public class StepBonuses
	{
		[LsJson("p")]
		public long Points;

		[LsJson("b")]
		public QuestBonuses Bonuses;

		/// <summary>
		/// Stores the points and the bonuses reference as given, with no copy.
		/// </summary>
		public StepBonuses(long points, QuestBonuses bonuses)
		{
			Points = points;
			Bonuses = bonuses;
		}
	}

	public class QuestCompletionPvP
	{
		[LsJson("g")]
		public long PointsGathered;

		[LsJson("b")]
		public List<StepBonuses> Bonuses;

		[LsJson("l")]
		public int UserLeague;
	}
}
