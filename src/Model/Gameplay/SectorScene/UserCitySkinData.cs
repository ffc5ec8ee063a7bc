/*
 * Serializable state of a user's city skins: the purchased skin ids, the current skin and the last
 * purchase time, with an in-place Update and a hash over all three.
 */
using System;
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.SectorScene
{
    public class UserCitySkinData : IUpdatable<UserCitySkinData>
    {
        [Json("p")]
        public List<int> PurchasedSkinTypeIds;
        
        [Json("c")]
        public int CurrentSkinTypeId;
        
        [Json("d")]
        public DateTime LastPurchaseTime;

        public UserCitySkinData()
        { }
        
        public void Update(UserEditContext user, UserCitySkinData other)
        {
            // The purchased list is assigned by reference, so both objects share the same list
            // afterwards.
            PurchasedSkinTypeIds = other.PurchasedSkinTypeIds;
            
            LastPurchaseTime = other.LastPurchaseTime;
            
            // OnSkinChanged is queued only when UpdatableUtils.Update reports a change to the
            // current skin id.
            if (UpdatableUtils.Update(ref CurrentSkinTypeId, other.CurrentSkinTypeId))
            {
                user.Sector.OnSkinChanged.Enqueue();
            }
        }
        
        public int CalcHash()
        {
            var hc = CurrentSkinTypeId;
            // Multiplication binds tighter than ^, so each step is (hc * 397) ^ next.
            hc = hc * 397 ^ LastPurchaseTime.GetHashCode();
            hc = hc * 397 ^ UpdatableUtils.CalcHash(PurchasedSkinTypeIds, (o) => o);
            return hc;
        }
    }
}
