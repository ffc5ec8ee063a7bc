using System.Collections.Generic;
using System.Linq;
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

		/// <summary>
		/// The unit slots a tower has at each level, index 0 for level 1. Null where the server
		/// has no tower limits.
		/// </summary>
		// Key chosen in the style of the sibling keys; no copy shows it.
		[Json("us")]
		public List<TowerUnitSlotInfo>[] TowerUnitSlotsByLevel;

		public TowerUnitSlotInfo GetUnitSlot(int levelId, int slotId)
		{
			if (TowerUnitSlotsByLevel == null || levelId < 0 || levelId >= TowerUnitSlotsByLevel.Length || TowerUnitSlotsByLevel[levelId] == null)
				return null;
			return TowerUnitSlotsByLevel[levelId].Find(slot => slot.Id == slotId);
		}

		/// <summary>
		/// The slot with that id at whatever level lists it first.
		/// </summary>
		public TowerUnitSlotInfo GetUnitSlotById(int slotId)
		{
			if (TowerUnitSlotsByLevel == null)
				return null;
			return TowerUnitSlotsByLevel.Where(slots => slots != null).SelectMany(slots => slots).FirstOrDefault(slot => slot.Id == slotId);
		}
	}

	/// <summary>
	/// One unit slot of a tower: free, or bought once for its price.
	/// </summary>
	public class TowerUnitSlotInfo
	{
		// Keys chosen in the style of the sibling keys; no copy shows them.
		[Json("i")]
		public int Id;

		[Json("p")]
		public Resources Price;

		public bool IsPaid()
		{
			return Price != null && !Price.IsEmpty();
		}

		public bool IsPayFree()
		{
			return !IsPaid();
		}
	}
}
