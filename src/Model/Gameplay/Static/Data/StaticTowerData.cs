/*
 * Holds tower settings from JSON: upgrade prices, the maximum level, antigen limits and transfer
 * penalties by distance step and tower level, and defender slot lists per level. Two lookups
 * search those slot lists, one within a single level entry and one across all of them.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Locations.Towers;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticTowerData
	{
		[Json("u")]
		public Resources[] UpgradePrice;

		[Json("t")]
		public int MaximumTowerLevel;

		[Json("a")]
		public double[] AntigenLimitByLevel;

		[Json("s")]
		public double AntigenTransferDistanceStep;

		[Json("w")]
		public double[] AntigenTransferPenaltyForDistanceSteps;

		[Json("d")]
		public double AntigenTransferMaxDistance;

		[Json("z")]
		public double AntigenTransferPenaltyPerTowerLevel;

		/// <summary>
		/// Defender slots for each tower level, indexed by level - 1. The key "us" is this build's
		/// choice (no copy holds it).
		/// </summary>
		[Json("us")]
		public List<TowerUnitSlotInfo>[] TowerUnitSlotsByLevel;

		/// <summary>
		/// Returns null when the array is null, levelId falls outside it, or that entry is null.
		/// Otherwise it returns the first slot with the id, or null if none has it. Example: with
		/// three entries, levelId 3 gives null.
		/// </summary>
		public TowerUnitSlotInfo GetUnitSlot(int levelId, int slotId)
		{
			if (TowerUnitSlotsByLevel == null || levelId < 0 || levelId >= TowerUnitSlotsByLevel.Length
			    || TowerUnitSlotsByLevel[levelId] == null)
				return null;
			return TowerUnitSlotsByLevel[levelId].FirstOrDefault(s => s.Id == slotId);
		}

		/// <summary>
		/// Skips null level lists and searches them in array order, so when ids repeat across
		/// levels the lowest index wins. It returns null when no slot matches.
		/// </summary>
		public TowerUnitSlotInfo GetUnitSlotById(int slotId)
		{
			if (TowerUnitSlotsByLevel == null)
				return null;
			return TowerUnitSlotsByLevel.Where(l => l != null).SelectMany(l => l).FirstOrDefault(s => s.Id == slotId);
		}
	}
}
