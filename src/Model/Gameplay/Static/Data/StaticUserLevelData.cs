using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	/// <summary>
	/// Level-up rewards and the points each action gives.
	/// </summary>
	public class StaticUserLevelData
	{
		[Json(Key = "g")]
		public int GoldMoneyForLevelUp;

		[Json(Key = "p")]
		public int[] PointsForLevel;

		/// <summary>
		/// Sparse table: only the levels listed here get crystals.
		/// </summary>
		[Json(Key = "cl")]
		public Dictionary<int, int> CrystalsForLevel;

		[Json(Key = "m")]
		public Dictionary<int, int> MobilizersForLevel;

		/// <summary>
		/// These initializers are used as defaults when the server omits the key.
		/// </summary>
		[Json(Key = "t")]
		public int TechnologyLearnedPoints = 20;

		[Json(Key = "td")]
		public int TechnologyWithDrawingsLearnedPoints = 50;

		[Json(Key = "tu")]
		public int TechnologyUpgradePoints = 50;

		[Json(Key = "bf")]
		public int BuildingFunctionalPoints = 50;

		[Json(Key = "bfu")]
		public int BuildingFunctionalUpgradePoints = 50;
	}
}
