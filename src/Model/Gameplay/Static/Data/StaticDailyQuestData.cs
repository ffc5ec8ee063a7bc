/*
 * Holds daily quest settings read from JSON through the short keys on each field. These cover the
 * number of refreshes per day and the delay between them, the closed-quest cap, quest types, quest
 * descriptions, per-VIP-level count bonuses and refresh limits keyed by an int. A description is
 * tied to its type by DailyQuestTypeId.
 */
using System.Collections.Generic;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Serialization;

using Assets.Model.Base.Gameplay.Quests.Data;
namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticDailyQuestData
	{
		[Json("r")]
		public int RefreshesNumberPerDay;

		[Json("d")]
		public double RefreshDelayHours;

		[Json("m")]
		public int MaximumClosedQuests;

		[Json("t")]
		public List<DailyQuestType> DailyQuestTypes;

		[Json("q")]
		public List<DailyQuestDescription> QuestDescriptions;

        [Json("cl")]
        public Dictionary<int, int[]> QuestCountBonusByVipLevel;

        [Json("rl")]
        public Dictionary<int, int> RefreshLimitByKind;
	}

	public class DailyQuestDescription
	{
		[Json("i")]
		public int QuestId;

		/// <summary>
		/// Matches the Id of one entry in DailyQuestTypes.
		/// </summary>
		[Json("t")]
		public int DailyQuestTypeId;

		[Json("n")]
		public LocalizedText Name;	

		[Json("k")]
		public DailyQuestKind Kind;

		[Json("r")]
		public DailyQuestRareness Rareness;
	}

	public class DailyQuestType
	{
		[Json("i")]
		public int Id;
		
		[Json("n")]
		public string Name;

		[Json("l")]
		public LocalizedText NameLocalized;

		[Json("u")]
		public string IconUrl;
	}
}
