/*
 * A compact serialized summary of a location: id, revision, segment, hash, position, name,
 * occupant, and optional mine, tower and city info. The Is properties work out the kind from which
 * info part is present. LocationWrapper reads the mine info and the Finalized flag for mine timing
 * and dynamic mine checks.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Misc;
using Assets.Serialization;
using MapPos = Assets.Model.Base.Gameplay.Map.MapPos;

namespace Assets.Model.Gameplay.Locations.Notes
{
    public partial class LocationNote : INote
    {
        [Json("i")]
        public long Id { get; set; }

        [Json("v")]
        public long Revision;

        /// <summary>
        /// Segment that per-location requests such as CollectMineResourcesCmd are sent to.
        /// </summary>
        [Json("g")]
        public int SegmentId { get; set; }

        [Json("h")]
        public long Hash { get; set; }

        [Json("m")]
        public MapPos MapPos;

        [Json("a")]
        public string Name;

        [Json("o")]
        public long? OccupantUserId;

        [Json("c")]
        public long? OccupantAllianceId;

        [Json("d")]
        public DateTime? OccupationStartTime;

        [Json("n")]
        public LocationNoteMineData MineInfo;

        [Json("t")]
        public LocationNoteTowerData TowerInfo;

        public bool IsMine
        {
            get { return MineInfo != null; }
        }

        public bool IsTower
        {
            get { return TowerInfo != null; }
        }

		/// <summary>
		/// A finalized location is never treated as an active dynamic mine.
		/// </summary>
		[Json("f")]
		public bool Finalized;

		[Json("l")]
		public LocationNoteCityData CityInfo;

		[Json("el")]
		public List<LightEffectItem> EffectItems;

		/// <summary>
		/// Requires mine info first, so a note without it is never dynamic.
		/// </summary>
		public bool IsDynamicMine { get { return IsMine && MineInfo.IsDynamic; } }

		public bool IsCity { get { return CityInfo != null; } }

    }
}
