/*
 * Static description of an achievement kind: its ids, its localized texts and a list of per-level
 * entries, each pairing a value with the prizes granted at that level.
 */
using System.Collections.Generic;
using Assets.Model.Common.Localization;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Achievements
{
	public class AchievementType
	{
		[Json("i")]
		public AchievementTypeId TypeId;

		[Json("k")]
		public AchievementKindId KindId;

		[Json("n")]
		public LocalizedText Name;

		[Json("d")]
		public LocalizedText Description;

		[Json("l")]
		public List<AchievementTypeLevelInfo> LevelInfos;
	}

	/// <summary>
	/// Each prize field is independent, so one level may carry several kinds of prize at once.
	/// </summary>
	public class AchievementTypeLevelInfo
	{
		[Json("v")]
		public double Value;

		[Json("t")]
		public Troops.Troops TroopsPrize;

		[Json("r")]
		public Common.Resources Resources;

		[Json("e")]
		public int SkillPoints;

		[Json("p")]
		public double GoldMoneyPrize;

		[Json("c")]
		public int ConstructionBlockPrize;

		[Json("b")]
		public Dictionary<int, int> BlackMarketItemsPrize;

		[Json("z")]
		public int VipPoints;

		[Json("x")]
		public int RobberyCounter;
	}
}
