using System.Collections.Generic;
using Assets.Common.Extensions;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Serialization;
using Assets.Utils.Logging;

namespace Assets.Model.Gameplay.Static.Data
{
	/// <summary>
	/// Server-supplied daily quest settings; quest descriptions point at a type through
	/// DailyQuestTypeId.
	/// </summary>
	public class StaticDailyQuestData
	{
		[Json(Key = "r")]
		public int RefreshesNumberPerDay;

		[Json(Key = "d")]
		public double RefreshDelayHours;

		[Json(Key = "m")]
		public int MaximumClosedQuests;

		[Json(Key = "t")]
		public List<DailyQuestType> DailyQuestTypes;

		[Json(Key = "q")]
		public List<DailyQuestDescription> QuestDescriptions;
	}

	public class DailyQuestDescription
	{
		[Json(Key = "i")]
		public int QuestId;

		[Json(Key = "t")]
		public int DailyQuestTypeId;

		[Json(Key = "n")]
		public LocalizedText Name;	

		[Json(Key = "k")]
		public DailyQuestKind Kind;

		[Json(Key = "r")]
		public DailyQuestRareness Rareness;
	}

	public class DailyQuestType
	{
		[Json(Key = "i")]
		public int Id;
		
		[Json(Key = "n")]
		public string Name;

		[Json(Key = "l")]
		public LocalizedText NameLocalized;

		[Json(Key = "u")]
		public string IconUrl;
	}
}
