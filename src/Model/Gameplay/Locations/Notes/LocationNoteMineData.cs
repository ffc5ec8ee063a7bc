/*
 * Serialized description of a mine on a location note. Its stop time is TimeFound plus
 * TimeToLiveDays, and the two level fields bound which attackers may target it.
 */
using Assets.Model.Gameplay.Common;
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Locations.Notes
{
	public class LocationNoteMineData
	{
		[Json("t")] public int TypeId;
		[Json("r")] public double ResourceTotal;
		[Json("m")] public long? MaxArtifactIssueCost;
		[Json("f")] public DateTime TimeFound;
		[Json("l")] public double TimeToLiveDays;
		[Json("b")] public double CollectedResourceLimit;
		[Json("d")] public double CollectionTimeDelayHours;
		[Json("n")] public int? AttackersMinimalLevel;
		[Json("x")] public int? AttackersMaximalLevel;

        [JsonAttribute("e")]
        public ResourceTypeId? ResourceTypeId;

        [JsonAttribute("c")]
        public DateTime? DateFinalized;

        [JsonAttribute("df")]
        public DateTime? FreeFrom;

        [JsonAttribute("dr")]
        public double? Resources;

        /// <summary>
        /// A mine is dynamic whenever Resources has a value, including 0, which the note manager
        /// reads as a finalized dynamic mine.
        /// </summary>
        public bool IsDynamic => Resources.HasValue;
	}
}
