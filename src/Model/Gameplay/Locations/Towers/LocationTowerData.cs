/*
 * Serialized state of an alliance tower: level, stored resources, transfer histories, guard attack
 * timing, antigen with its mutation and transfer records, and unit slots. AddResourcesHistory
 * keeps the resource history newest first and no longer than ResourceTransferHistoryMaxCount.
 * Level is used as Level - 1 to index the static upgrade price table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Alliances;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Gameplay.Troops;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Locations.Towers
{
	public class LocationTowerData
	{
		public const int ResourceTransferHistoryMaxCount = 30;

		[Json("l")] public int Level;
		[Json("r")] public Common.Resources Resources;
		[Json("h")] public List<ResourceTransfer> ResourceTransferHistory;

		[Json("c")] public DateTime? ConsumptionStartTime;
		[Json("d")] public DateTime? LastDowngradeTime;

		[Json("z")] public DateTime? LastTowerGuardAttackTime;
		[Json("y")] public DateTime? NextTowerGuardAttackTime;
		[Json("i")] public bool NextTowerGuardAttackIsIntelligence;
		[Json("p")] public double GuardPowerLimit;

		[Json("a")] public double Antigen;
		[Json("m")] public List<AntigenMutation> AntigenMutationHistory;
		[Json("t")] public List<AntigenTransfer> AntigenTransferHistory;
		[Json("o")] public List<TroopsTransfer> TroopsTransferHistory;

		[Json("n")] public long Number;

		// The key "us" is this build's choice (no copy holds it).
		[Json("us")] public List<TowerUnitSlot> UnitSlots;

		/// <summary>Null when the tower has no slot with this id.</summary>
		public TowerUnitSlot GetUnitSlot(int slotId)
		{
			return UnitSlots == null ? null : UnitSlots.FirstOrDefault(s => s.SlotId == slotId);
		}

		/// <summary>
		/// The newest entry goes to index 0, and the list is created on first use. Past 30 entries
		/// the tail, which holds the oldest, is cut. For example, 30 entries plus one insert gives
		/// 31, and index 30 is removed.
		/// </summary>
		public void AddResourcesHistory(ResourceTransfer item)
		{
			if (ResourceTransferHistory == null)
				ResourceTransferHistory = new List<ResourceTransfer>();

			ResourceTransferHistory.Insert(0, item);

			if (ResourceTransferHistory.Count > ResourceTransferHistoryMaxCount)
			{
				var countToRemove = ResourceTransferHistory.Count - ResourceTransferHistoryMaxCount;
				ResourceTransferHistory.RemoveRange(ResourceTransferHistory.Count - countToRemove, countToRemove);
			}
		}
	}

	/// <summary>
	/// One contribution to a tower, as recorded by ContributeResourcesCmd.
	/// </summary>
	public class ResourceTransfer
	{
		[Json("u")] public long UserId;
		[Json("d")] public DateTime Date;
		[Json("r")] public Common.Resources Resources;
	}

	/// <summary>
	/// One record kept in TroopsTransferHistory.
	/// </summary>
	public class TroopsTransfer
	{
		[Json("i")] public long UserId;
		[Json("d")] public DateTime TransferDate;
		[Json("o")] public TroopsOrderId OrderId;
		[Json("t")] public Troops.Troops Troops;
	}
}
