/*
 * Holds the user's trigger promotions and the next promotion id, and merges a newer copy into
 * itself. Update matches promotions by PromotionId and, when UpdateAll reports a change through
 * either callback, asks the trigger wrapper to fetch any uncached packs.
 */
using System.Collections.Generic;
using Assets.Serialization;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Network.GameServer;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay;

namespace Assets.Model.Base.Gameplay.Triggers.Data
{
    public class UserTriggerData : IUpdatable<UserTriggerData>
    {
        [Json("n")]
        public long NextPromotionId = 1;
        [Json("e")]
        public List<UserTriggerPromotion> TriggerPromotions;

        public void Update(UserEditContext user, UserTriggerData other)
        {
            bool changed = false;
            this.NextPromotionId = other.NextPromotionId;
            UpdatableUtils.UpdateAll(user, ref this.TriggerPromotions, other.TriggerPromotions,
                (t, o) => t.PromotionId == o.PromotionId,
                (u, i) => changed = true,
                (u, i) => changed = true);
            // RefreshTriggerPacks returns true only when it started a pack request, whose success
            // enqueues OnChanged; otherwise the event is enqueued here so listeners still learn of
            // the change.
            if (changed && !user.Triggers.RefreshTriggerPacks())
            {
                user.Triggers.OnChanged.Enqueue();
            }
        }

        public int CalcHash()
        {
            var hash = NextPromotionId.GetHashCode();
            // unchecked lets the multiply wrap instead of throwing in a checked context.
            hash = unchecked(hash * 397 ^ (this.TriggerPromotions == null ? 0 : this.TriggerPromotions.GetHashCode()));
            return hash;
        }

    }
}
