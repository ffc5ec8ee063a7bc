/*
 * Serialized mine state for a location, using short JSON keys. LocationWrapperReadOnly derives the
 * hourly rate, stop time and collection times from these fields.
 */
using System;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Json = Assets.Serialization;


namespace Assets.Model.Base.Gameplay.Locations.Mines
{
	public class LocationMineData
	{
		[Json.Json("t")]
		public int TypeId;

		[Json.Json("r")]
		public double ResourceTotal;

		[Json.Json("h")]
		public ResourceTypeId? ResourceTypeId;

		[Json.Json("f")]
		public DateTime TimeFound;

		[Json.Json("l")]
		public double TimeToLiveDays;

		/// <summary>
		/// Zero here makes the fill percent fall back to the 24-hour measure.
		/// </summary>
		[Json.Json("b")]
		public double CollectedResourceLimit;

		[Json.Json("d")]
		public double CollectionTimeDelayHours;

		/// <summary>
		/// Null until the first collection; readers then fall back to the occupation start.
		/// </summary>
		[Json.Json("s")]
		public DateTime? LastCollectionTime;

		[Json.Json("m")]
		public long? MaxArtifactIssueCost;

		[Json.Json("n")]
		public int? AttackersMinimalLevel;

		[Json.Json("x")]
		public int? AttackersMaximalLevel;

		/// <summary>
		/// A non-null value, on a location that is not finalized, is what CheckDynamicMine treats
		/// as a dynamic mine.
		/// </summary>
		[Json.Json("e")]
		public DynamicMineData DynamicMineData;
	}

	public class DynamicMineData
	{
		[Json.Json("t")]
		public int MineTypeInfoId;

		[Json.Json("f")]
		public DateTime? FreeFrom;

		[Json.Json("r")]
		public double Resources;

		[Json.Json("s")]
		public double MiningSpeed;

		/// <summary>
		/// Keyed by troops type id and passed to GetTroopsCapacity.
		/// </summary>
		[Json.Json("c")]
		public System.Collections.Generic.Dictionary<int, double> CapacityBonusByTroopsTypeId;
	}
}
