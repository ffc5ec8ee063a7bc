/*
 * Holds one artifact type's data as read through its Json-keyed fields: its kind, level, rareness
 * and issue cost, whether it is issued in raids or battles, its selling price, and a set of
 * optional bonuses.
 */
using Assets.Model.Common;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Common.SceneObjectTypes.Info
{
    public class ArtifactTypeInfo
    {
        [Json("k")]
        public ArtifactKindId KindId;

        [Json("l")]
        public long Level;

        [Json("r")]
        public ArtifactRareness Rareness;

        /// <summary>
        /// Null lets an entry carry no duration at all, which readers can tell apart from zero
        /// days.
        /// </summary>
        [Json("d")]
        public double? ActiveDays;

        [Json("c")]
        public long IssueCost;

        [Json("at")]
        public int[] AffectedTypes; // may be incomplete and contain only some part of type ids 

        /// <summary>
        /// Each nullable bonus can be absent, which is distinct from an explicit 0.
        /// </summary>
        [Json("ab")]
        public double? AttackBonus;

        [Json("db")]
        public double? DefenseBonus;

        [Json("rb")]
        public double? IntelligenceBonus;

        [Json("mv")]
        public double? MovementSpeedBonus;

        [Json("cb")]
        public double? ConstructionSpeedBonus;

        [Json("pp")]
        public double? PriceBonus;

        [Json("cc")]
        public double? CarryingCapacityBonus;

        [Json("tb")]
        public double? TechResearchSpeedBonus;

        [Json("sb")]
        public double? SectorDefenseBonus;

        [Json("ib")]
        public double? SectorIntelligenceDefenseBonus;

        /// <summary>
        /// Unlike the single-number bonuses around it, the mining bonus is given per resource.
        /// </summary>
        [Json("xb")]
        public Resources ResourcesMiningBonus;

        [Json("yb")]
        public double? ResourcesConsumptionBonus;

        [Json("x")]
        public bool IssueInRaids;

        [Json("b")]
        public bool IssueInBattles;

        [Json("p")]
        public Resources SellingPrice;
    }
}
