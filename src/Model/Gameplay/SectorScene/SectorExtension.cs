using Assets.Model.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Gameplay.SectorScene
{
    /// <summary>
    /// Describes one purchasable growth of the sector: new side length, its price and how many
    /// friends it needs.
    /// </summary>
    public class SectorExtension
    {
        [Json("x")] 
        public int SideLength;

        [Json("p")] 
        public Resources Price;

        [Json("f")] 
        public int RequiredFriends;

        public SectorExtension()
        {
        }

        public SectorExtension(int sideLength, Resources price, int requiredFriends)
        {
            SideLength = sideLength;
            Price = price;
            RequiredFriends = requiredFriends;
        }

        /// <summary>
        /// Price.Equals throws when this Price is null; RequiredFriends is compared as an int.
        /// </summary>
        public bool Equals(SectorExtension other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return SideLength == other.SideLength && Price.Equals(other.Price) && RequiredFriends.Equals(other.RequiredFriends);
        }
    }
}
