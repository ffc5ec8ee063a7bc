/*
 * Serialized mine state from the server. LocationMineData carries the classic mine parameters that
 * LocationWrapper turns into rates and times: total resource, lifetime counted from the found
 * time, buffer limit, collection delay and last collection. DynamicMineData, set only for dynamic
 * mines, adds remaining resources, mining speed and capacity bonuses by troop type.
 */
using Assets.Model.Gameplay.Common;
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Locations.Mines
{
    public class LocationMineData
    {
        [Json("t")]
        public int TypeId;

        [Json("r")]
        public double ResourceTotal;    // total resource in mine

        [Json("f")]
        public DateTime TimeFound;      // when mine found

        [Json("l")]
        public double TimeToLiveDays;   // when mine stopped to give resource and has null resource left

        [Json("b")]
        public double CollectedResourceLimit;   // maximum size of collected buffer

        [Json("d")]
        public double CollectionTimeDelayHours;

        /// <summary>
        /// Null until the first collection; mine calculations then count from the occupation start.
        /// </summary>
        [Json("s")]
        public DateTime? LastCollectionTime;

        [Json("m")]
        public long? MaxArtifactIssueCost;

        [Json("n")]
        public int? AttackersMinimalLevel;

        [Json("x")]
        public int? AttackersMaximalLevel;

		/// <summary>
		/// When null, the dynamic mine calculations treat the resource as money.
		/// </summary>
		[Json("h")]
		public ResourceTypeId? ResourceTypeId;

		[Json("e")]
		public DynamicMineData DynamicMineData;
    }

	public class DynamicMineData
	{
		[Json("t")]
		public int MineTypeInfoId;

		[Json("f")]
		public DateTime? FreeFrom;

		[Json("r")]
		public double Resources;

		[Json("s")]
		public double MiningSpeed;

		/// <summary>
		/// Keyed by troop type id and passed to GetTroopsCapacity when computing an occupant's
		/// capacity.
		/// </summary>
		[Json("c")]
		public System.Collections.Generic.Dictionary<int, double> CapacityBonusByTroopsTypeId;
	}
}
