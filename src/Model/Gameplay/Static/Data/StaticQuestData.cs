/*
 * Adds stats-quest settings to the partial StaticQuestData. Each StatsQuestType lists levels, and
 * each level gives a prototype id, a required value, and Game Center and Google Play ids. The
 * three tutorial settings are nullable ints, so readers must handle a missing value.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public partial class StaticQuestData
	{
		[Json("s")]
		public List<StatsQuestType> StatsQuestTypes;

		[Json("tqc")]
		public int? TutotialQuestsCount;

		[Json("tqi")]
		public int? TutotialQuestMinPrototypeId;

		[Json("tqa")]
		public int? TutotialQuestMaxPrototypeId;
	}

	public class StatsQuestType
	{
		[Json("s")]
		public StatsTypeId StatsId;

		[Json("l")]
		public List<StatsQuestLevel> Levels;
	}

	public class StatsQuestLevel
	{
		[Json("gc")]
		public string GameCenterId;

		[Json("gp")]
		public string GooglePlayId;

		[Json("p")]
		public int PrototypeId;

		[Json("r")]
		public double RequiredValue;
	}
}
