/*
 * Describes one offer a user can buy, stored under short JSON keys. Update copies number, price
 * and buy date from another instance but leaves TypeId as it is, and CalcHash mixes all four
 * fields into one int, TypeId first.
 */
using Assets.Model.Gameplay.Common;
using Assets.Serialization;
namespace Assets.Model.Gameplay.Users.Data
{
    public class SpecialOffer : IUpdatable<SpecialOffer>
    {
        [Json("i")]
        public int TypeId;
        [Json("n")]
        public long? Number;
        [Json("p")]
        public Resources Price;
        [Json("d")]
        public System.DateTime? BuyDate;
    
        #region IUpdatable<SpecialOffer> Members
    
        public void Update(UserEditContext user, SpecialOffer other)
        {
            Number = other.Number;
            Price = other.Price;
            BuyDate = other.BuyDate;
        }

        public int CalcHash()
        {
            int hash = TypeId;
            hash = hash*397 ^ Number.GetHashCode();
            hash = hash*397 ^ BuyDate.GetHashCode();
            // A null Price adds 0, just as the empty nullable Number and BuyDate hash to 0 by
            // Nullable<T> rules.
            hash = hash*397 ^ (Price != null? Price.GetHashCode() : 0);
            return hash;
        }
        #endregion
    }
}
