using System;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Misc;
using Assets.Serialization;
using MapPos = Assets.Model.Base.Gameplay.Map.MapPos;

namespace Assets.Model.Gameplay.Locations.Notes
{
    /// <summary>
    /// Short summary of a location. Exactly which kind it is depends on which of MineInfo or
    /// TowerInfo is set.
    /// </summary>
    public class LocationNote : INote
    {
        [Json("i")]
        public long Id { get; set; }

        [Json("v")]
        public long Revision;

        /// <summary>
        /// Used to route per-location requests to the right server segment.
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
    }
}
