/*
 * Describes an offered mining boost, with its type, percentage, price and period stored under
 * short JSON keys.
 */
namespace Assets.Model.Gameplay.Common
{
    using Assets.Serialization;

    public class ResourceMiningBoostType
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

        /// <summary>
        /// Null gives false and the same instance gives true; otherwise two boosts count as equal
        /// when type id and percentage match, whatever their Price and Period.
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
