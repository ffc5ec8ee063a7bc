/*
 * Describes an offered consumption boost, whose type, percentage, price and period are stored
 * under short JSON keys. Besides an empty constructor, it has one that fills all four fields, and
 * Equals compares only type and percentage.
 */
namespace Assets.Model.Gameplay.Common
{
    using Assets.Serialization;

    public class ResourceConsumptionBonusBoostType
    {
        // ReSharper disable once InconsistentNaming
        [Json("t")]
        public BoostTypeId BoostTypeId;

        [Json("s")]
        public int Percentage;

        [Json("r")]
        public Resources Price;

        [Json("p")]
        public double Period;

        public ResourceConsumptionBonusBoostType()
        {
        }

        /// <summary>
        /// Note the parameter order: period comes before price.
        /// </summary>
        public ResourceConsumptionBonusBoostType(
            BoostTypeId boostTypeId, int percentage, double period, Resources price)
        {
            this.BoostTypeId = boostTypeId;
            this.Percentage = percentage;
            this.Price = price;
            this.Period = period;
        }

        /// <summary>
        /// Takes a ResourceMiningBoostType and returns false for null; otherwise a matching type id
        /// and percentage are enough, and Price and Period are ignored.
        /// </summary>
        public bool Equals(ResourceMiningBoostType other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return other.BoostTypeId == this.BoostTypeId && other.Percentage == this.Percentage;
        }
    }
}
