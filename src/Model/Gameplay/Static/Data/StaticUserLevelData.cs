/*
 * Holds user-level settings from JSON: gold money for level up, points per level, per-level
 * crystal and mobilizer counts keyed by int, and point awards. The five point-award fields get
 * initial values of 20 or 50 whenever an instance is constructed.
 */
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticUserLevelData
	{
		[Json("g")]
		public int GoldMoneyForLevelUp;

		[Json("p")]
		public int[] PointsForLevel;

		[Json("cl")]
		public Dictionary<int, int> CrystalsForLevel;

		[Json("m")]
		public Dictionary<int, int> MobilizersForLevel;

		[Json("t")]
		public int TechnologyLearnedPoints = 20;

		[Json("td")]
		public int TechnologyWithDrawingsLearnedPoints = 50;

		[Json("tu")]
		public int TechnologyUpgradePoints = 50;

		[Json("bf")]
		public int BuildingFunctionalPoints = 50;

		[Json("bfu")]
		public int BuildingFunctionalUpgradePoints = 50;
	}
}
