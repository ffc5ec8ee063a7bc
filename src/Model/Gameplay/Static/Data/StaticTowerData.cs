using Assets.Model.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	/// <summary>
	/// Tower upgrade prices and antigen transfer rules.
	/// </summary>
	public class StaticTowerData
	{
		[Json(Key = "u")]
		public Resources[] UpgradePrice;

		[Json(Key = "t")]
		public int MaximumTowerLevel;

		/// <summary>
		/// Antigen limit for each tower level, indexed by level.
		/// </summary>
		[Json(Key = "a")]
		public double[] AntigenLimitByLevel;

		[Json(Key = "s")]
		public double AntigenTransferDistanceStep;

		/// <summary>
		/// Penalty for each distance step of size AntigenTransferDistanceStep, up to
		/// AntigenTransferMaxDistance.
		/// </summary>
		[Json(Key = "w")]
		public double[] AntigenTransferPenaltyForDistanceSteps;

		[Json(Key = "d")]
		public double AntigenTransferMaxDistance;

		[Json(Key = "z")]
		public double AntigenTransferPenaltyPerTowerLevel;
	}
}
