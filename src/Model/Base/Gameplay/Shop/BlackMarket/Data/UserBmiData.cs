/*
 * Records one owned black market item by its type id and optional expiry. Equality and hashing
 * cover both fields, so copies can be compared and used as keys.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    /// <summary>
    /// One owned black market item: its type and, for an item that runs out, when.
    /// </summary>
    public class UserBmiData : IEquatable<UserBmiData>
    {
        [Json("t")] public int TypeId;
        [Json("e")] public DateTime? ExpiryDate;

        public UserBmiData()
        {
        }

        public UserBmiData(int typeId, DateTime? expiryDate)
        {
            TypeId = typeId;
            ExpiryDate = expiryDate;
        }

        public bool Equals(UserBmiData other)
        {
            // Two items that both have no expiry are equal when their types match, because the
            // lifted == treats two nulls as equal.
            return other != null && TypeId == other.TypeId && ExpiryDate == other.ExpiryDate;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as UserBmiData);
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 spreads the type id before the XOR; a missing expiry hashes as 0
            // under Nullable's GetHashCode.
            return TypeId * 397 ^ ExpiryDate.GetHashCode();
        }
    }
}
