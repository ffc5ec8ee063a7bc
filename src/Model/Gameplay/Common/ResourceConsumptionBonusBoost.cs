/*
 * Holds one consumption boost read from JSON: its type, its percentage and the time it lasts
 * until.
 */
namespace Assets.Model.Gameplay.Common
{
    using System;

    using Assets.Serialization;

    public class ResourceConsumptionBonusBoost
    {
        [Json("t")]
        public BoostTypeId TypeId;

        [Json("p")]
        public int BoostPercentage;

        [Json("d")]
        public DateTime Until;
    }
}
