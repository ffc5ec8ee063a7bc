/*
 * Records one click on a building: an optional click id, the building id and the resources
 * collected.
 */
using Assets.Model.Gameplay.Common;
namespace Assets.Model.Base.Gameplay.SectorScene
{
    using Assets.Model.Base.Gameplay.Common;
    using Assets.Model.Gameplay.Common.SceneObjects;

    using Assets.Serialization;

    public class ClickedBuildingInfo
    {
        [JsonAttribute("c")]
        public long? ClickId;
        [JsonAttribute("i")]
        public long BuildingId;
        [JsonAttribute("r")]
        public Resources CollectedResources;
        /// <summary>
        /// Excluded from JSON; only the other three fields are serialized.
        /// </summary>
        [JsonSkipAttribute]
        public SceneObject Building;
    }
}
