using System.Collections.Generic;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticQuestData
	{
		[Json(Key = "s")]
		public List<StatsQuestType> StatsQuestTypes;

		[Json(Key = "tqc")]
		public int? TutotialQuestsCount;

		[Json(Key = "tqi")]
		public int? TutotialQuestMinPrototypeId;

		[Json(Key = "tqa")]
		public int? TutotialQuestMaxPrototypeId;
	}

	public class StatsQuestType
	{
		[Json(Key = "s")]
		public StatsTypeId StatsId;

		[Json(Key = "l")]
		public List<StatsQuestLevel> Levels;
	}

	public class StatsQuestLevel
	{
		[Json(Key = "gc")]
		public string GameCenterId;

		[Json(Key = "gp")]
		public string GooglePlayId;

		[Json(Key = "p")]
		public int PrototypeId;

		[Json(Key = "r")]
		public double RequiredValue;
	}
}
