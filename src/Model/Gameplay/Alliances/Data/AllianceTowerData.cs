/*
 * Holds an alliance's tower state: which towers it occupies, per-tower levels, nested troop
 * statistics, the members allowed to return tower troops, and two territory figures. Update
 * overwrites every field from a server copy. Each stats entry splits troops into four
 * TroopsGroupId maps of Count/Power pairs.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data
{
	public class AllianceTowerData : IUpdatable<AllianceTowerData>
    {
	    [Json("t")] public List<long> OccupiedTowerIds;
		/// <summary>
		/// Nested by two long keys before reaching the per-user stats object.
		/// </summary>
		[Json("s")] public Dictionary<long, Dictionary<long, AllianceUserTroopsStats>> TowerUserTroopsStats;
		[Json("l")] public Dictionary<long, int> TowerLevels;
		[Json("p")] public List<long> MembersPermittedToReturnTowerTroops;

		[Json("r")] public double OccupiedTeritory;
		[Json("u")] public double OccupiedTeritoryPure;

		public AllianceTowerData() { }

		/// <summary>
		/// Collections are taken by reference, not copied, so afterwards this object and other
		/// share the same lists and dictionaries, and a change through one shows in the other.
		/// </summary>
		public void Update(UserEditContext user, AllianceTowerData other)
		{
			OccupiedTowerIds = other.OccupiedTowerIds;
			TowerUserTroopsStats = other.TowerUserTroopsStats;
			TowerLevels = other.TowerLevels;
			MembersPermittedToReturnTowerTroops = other.MembersPermittedToReturnTowerTroops;

			OccupiedTeritory = other.OccupiedTeritory;
			OccupiedTeritoryPure = other.OccupiedTeritoryPure;
		}

		public int CalcHash()
		{
			return 0;
		}
    }

	public class TroopsStats
	{
		[Json("c")] public long Count;
		[Json("p")] public double Power;

		public TroopsStats() { }
	}

	public class AllianceUserTroopsStats
	{
		/// <summary>
		/// Every group map has the same shape: one Count plus one Power value per troops group.
		/// </summary>
		[Json("a")] public Dictionary<TroopsGroupId, TroopsStats> AttackPowerByGroup;
		[Json("d")] public Dictionary<TroopsGroupId, TroopsStats> DefensivePowerByGroup;
		[Json("i")] public Dictionary<TroopsGroupId, TroopsStats> IntelligencePowerByGroup;
		[Json("s")] public Dictionary<TroopsGroupId, TroopsStats> AttackingIntelligencePowerByGroup;

		public AllianceUserTroopsStats() { }
	}
}
