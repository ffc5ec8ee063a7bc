using System;
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Troops
{
    /// <summary>
    /// Player troop state as received; Update copies another snapshot in and raises change events.
    /// </summary>
    public class UserTroopsData : IUpdatable<UserTroopsData>
    {
        [Json("f")] public TroopsFactory TroopsFactory;

        [Json("r")] public Troops Troops;

        [Json("m")] public Troops MissileStorage;

        [Json("t")] public List<Troops> RecentLosses;

        [Json("l")] public DateTime? LastLossesDate;

        [Json("o")] public List<TroopsLosses> TroopsLosses;

        [Json("e")] public List<TroopsLosses> FreeTroopsLosses;

        public void Update(UserEditContext user, UserTroopsData other)
        {
            UpdatableUtils.Update(user, ref TroopsFactory, other.TroopsFactory);
            // Troops are swapped and announced only when they differ by Equals; a null current
            // Troops counts as different from any non-null value.
            if (!Equals(Troops, other.Troops)) {
                Troops = other.Troops;
                user.Troops.OnTroopsChanged.Enqueue(Troops);
            }
            MissileStorage = other.MissileStorage;
            RecentLosses = other.RecentLosses;
            LastLossesDate = other.LastLossesDate;
            TroopsLosses = other.TroopsLosses;
            FreeTroopsLosses = other.FreeTroopsLosses;
            // Loss fields are always overwritten and the losses event always fires, even when
            // nothing changed.
            user.Troops.OnLossesChanged.Enqueue();
        }

        public int CalcHash()
        {
            // 397-multiply-and-xor chain; changing field order changes every hash produced.
            int hashCode = LastLossesDate.GetHashCode();
            hashCode = hashCode*397 ^ (TroopsFactory != null ? TroopsFactory.CalcHash() : 0);
            hashCode = hashCode*397 ^ (Troops != null ? Troops.GetHashCode() : 0);
            hashCode = hashCode*397 ^ (MissileStorage != null ? MissileStorage.GetHashCode() : 0);
            // RecentLosses and the two loss lists are hashed per element, so the hash follows
            // their contents rather than the list instance.
            hashCode = hashCode*397 ^ (RecentLosses != null ? UpdatableUtils.CalcHash(RecentLosses, o => o.GetHashCode()) : 0);
            hashCode = hashCode*397 ^ (TroopsLosses != null ? UpdatableUtils.CalcHash(TroopsLosses, LossesHash) : 0);
            hashCode = hashCode*397 ^ (FreeTroopsLosses != null ? UpdatableUtils.CalcHash(FreeTroopsLosses, LossesHash) : 0);
            return hashCode;
        }

        // TroopsLosses has no hash of its own, so its fields are hashed here.
        private static int LossesHash(TroopsLosses losses)
        {
            int hashCode = losses.LossesDate.GetHashCode();
            hashCode = hashCode*397 ^ losses.ExpirationDate.GetHashCode();
            return hashCode*397 ^ (losses.Losses != null ? losses.Losses.GetHashCode() : 0);
        }
    }
}
