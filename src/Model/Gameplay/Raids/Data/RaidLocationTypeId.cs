/*
 * Raid location types from 1: twelve named types up to 12, then interleaved attacking and
 * defensive pairs, then three more set from 100; 0 matches none.
 */
namespace Assets.Model.Gameplay.Raids.Data
{
	public enum RaidLocationTypeId
	{
		RaidersCamp = 1,

		AbandonedBase,

		RuinsOfMetropolis,

		MutantsLair,

		TrackingStation,

		ShipSkeleton,

		OilDerrick,

		SecretBunker,

		RefugeeCamp,

		Settlement,

		Bunker,

		Dominion,

		/// <summary>
		/// The pairs interleave: AttackingLocationN is 11 + 2N and DefensiveLocationN is 12 + 2N,
		/// e.g. AttackingLocation1 is 13 and DefensiveLocation10 is 32, so in 13 to 60 odd values
		/// are attacking and even values defensive.
		/// </summary>
		AttackingLocation1,

		DefensiveLocation1,

		AttackingLocation2,

		DefensiveLocation2,

		AttackingLocation3,

		DefensiveLocation3,

		AttackingLocation4,

		DefensiveLocation4,

		AttackingLocation5,

		DefensiveLocation5,

		AttackingLocation6,

		DefensiveLocation6,

		AttackingLocation7,

		DefensiveLocation7,

		AttackingLocation8,

		DefensiveLocation8,

		AttackingLocation9,

		DefensiveLocation9,

		AttackingLocation10,

		DefensiveLocation10,

		AttackingLocation11,

		DefensiveLocation11,

		AttackingLocation12,

		DefensiveLocation12,

		AttackingLocation13,

		DefensiveLocation13,

		AttackingLocation14,

		DefensiveLocation14,

		AttackingLocation15,

		DefensiveLocation15,

		AttackingLocation16,

		DefensiveLocation16,

		AttackingLocation17,

		DefensiveLocation17,

		AttackingLocation18,

		DefensiveLocation18,

		AttackingLocation19,

		DefensiveLocation19,

		AttackingLocation20,

		DefensiveLocation20,

		AttackingLocation21,

		DefensiveLocation21,

		AttackingLocation22,

		DefensiveLocation22,

		AttackingLocation23,

		DefensiveLocation23,

		AttackingLocation24,

		DefensiveLocation24,

		// The numbers are this build's choice (no copy holds them), above DefensiveLocation24 (60).
		Defensive5 = 100,

		/// <summary>
		/// Defensive6 and Defensive7 follow as 101 and 102.
		/// </summary>
		Defensive6,

		Defensive7
	}
}
