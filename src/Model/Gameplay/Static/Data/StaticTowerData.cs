using Assets.Model.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	/// <summary>
	/// Tower upgrade prices and antigen transfer rules.
	/// </summary>
	public class StaticTowerData
	{
		[Json("u")]
		public Resources[] UpgradePrice;

		[Json("t")]
		public int MaximumTowerLevel;

		/// <summary>
		/// Antigen limit for each tower level, indexed by level.
		/// </summary>
		[Json("a")]
		public double[] AntigenLimitByLevel;

		[Json("s")]
		public double AntigenTransferDistanceStep;

		/// <summary>
		/// Penalty for each distance step of size AntigenTransferDistanceStep, up to
		/// AntigenTransferMaxDistance.
		/// </summary>
		[Json("w")]
		public double[] AntigenTransferPenaltyForDistanceSteps;

		[Json("d")]
		public double AntigenTransferMaxDistance;

		[Json("z")]
		public double AntigenTransferPenaltyPerTowerLevel;
	}
}
