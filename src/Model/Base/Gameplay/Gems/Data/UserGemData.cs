/*
 * Holds a user's gem state: the gem list, the active gems, the slot count and the unlocked slot
 * ids. Update merges another copy into this one and raises the change signal, and CalcHash folds
 * every field into one number.
 */
using Assets.Model.Base.Common.Collections;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Gems.Data
{
    using System.Collections.Generic;
    public class UserGemData : IUpdatable<UserGemData>
    {
        [Json("n")] public long NextObjectId = 1;
        [Json("g")] public CachedList<SceneObject, long> Gems;
        [Json("a")] public List<SceneObject> ActiveGems;
        [Json("s")] public int? ActiveGemsCount;
        [Json("l")] public List<int> ActivatedSlots;

        public void Update(UserEditContext user, UserGemData other) {
            UpdatableUtils.UpdateAll(user, ref Gems, other.Gems);
            UpdatableUtils.UpdateAll(user, ref ActiveGems, other.ActiveGems, (t, o) => t.Id == o.Id);

            NextObjectId = other.NextObjectId;
            ActiveGemsCount = other.ActiveGemsCount;
            // The other object's list is assigned, not copied, so both objects then share it.
            ActivatedSlots = other.ActivatedSlots;
            user.Gem.OnChanged.Enqueue();
        }

        public int CalcHash() {
            int hash = NextObjectId.GetHashCode();
            hash = hash * 397 ^ UpdatableUtils.CalcHash(Gems, g => g.CalcHash());
            hash = hash * 397 ^ UpdatableUtils.CalcHash(ActiveGems, g => g.CalcHash());
            hash = hash * 397 ^ (ActiveGemsCount == null ? 0 : ActiveGemsCount.GetHashCode());
            // The slot list is hashed by its contents, so two lists with equal contents hash
            // the same.
            hash = hash * 397 ^ (ActivatedSlots == null ? 0 : CalcSlotsHash(ActivatedSlots));
            return hash;
        }

        private static int CalcSlotsHash(List<int> slots) {
            int hash = 0;
            // Order matters here: [1, 2] gives 399 and [2, 1] gives 795; an empty list gives 0,
            // the same as null.
            foreach (var slot in slots) hash = hash * 397 ^ slot;
            return hash;
        }
    }
}
