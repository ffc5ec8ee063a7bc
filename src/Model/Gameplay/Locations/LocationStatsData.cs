/*
 * Serializable statistics for one location: its battle count, per-user counters and losses keyed
 * by user id, antigen totals, mutated troops and losses to the tower guard. The strings in the
 * Json attributes are the serialized key names. They only need to be unique within one class, so
 * Losses and the outer class can both use "l" and "p".
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Alliances;
using Assets.Model.Gameplay.Artifacts;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Gameplay.Troops;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Locations
{
	public class LocationStatsData
	{
		/// <summary>
		/// Pairs a percentage with the troops that were lost.
		/// </summary>
		public class Losses
		{
			[Json("p")] public double Percents;
			[Json("l")] public Troops.Troops Troops;
		}
		public class UserStats
		{
			/// <summary>
			/// Each attempt counter for occupation, intelligence and defense has a paired counter
			/// of the successful attempts.
			/// </summary>
			[Json("b")]  public int BattlesCount;
			[Json("o")]  public int OccupationCount;
			[Json("so")] public int OccupationSuccessfullCount;
			[Json("i")]  public int IntelligenceCount;
			[Json("si")] public int IntelligenceSuccessfullCount;
			[Json("d")]  public int DefenseCount;
			[Json("sd")] public int DefenseSuccessfullCount;

			[Json("ta")] public Losses AttackLosses;
			[Json("tl")] public Losses DefenseLosses;

			[Json("c")] public int CollectionsCount;
			[Json("r")] public double CollectedResources;

			[Json("a")] public List<int> ArtifactsIssued;
		}

		[Json("b")] public int BattlesCount;
		[Json("s")] public Dictionary<long, UserStats> UserStatsById;

		[Json("a")] public double AntigenGained;
		[Json("t")] public double AntigenSent;
		[Json("r")] public double AntigenReceived;
		[Json("x")] public double AntigenSpent;
		[Json("p")] public double AntigenReceivedPenalty;

		[Json("m")] public Troops.Troops TroopsMutated;

		[Json("l")] public Losses LossesFromTowerGuard; 
	}
}
