/*
 * Serialized per-user gem state: an id counter, inactive and active gem lists, the open slot count
 * and the opened slot ids. Update merges both lists by Id through UpdatableUtils, replaces the
 * other fields and raises OnChanged. CalcHash folds every field into one hash.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Gems.Data
{
    public class UserGemData : IUpdatable<UserGemData>
    {
        /// <summary>
        /// Starts at 1, and GemWrapper.IncrementNextObjectId hands out this value before advancing
        /// it.
        /// </summary>
        [Json("n")]
        public long NextObjectId = 1;

        [Json("g")]
        public List<SceneObject> Gems;

        [Json("a")]
        public List<SceneObject> ActiveGems;

        [Json("s")]
        public int? ActiveGemsCount;

        [Json("l")]
        public List<int> ActivatedSlots;

        public UserGemData() { }

        public void Update(UserEditContext user, UserGemData other)
        {
            UpdatableUtils.Update(user, ref Gems, other.Gems, (t, o) => t.Id == o.Id);
            UpdatableUtils.Update(user, ref ActiveGems, other.ActiveGems, (t, o) => t.Id == o.Id);
            NextObjectId = other.NextObjectId;
            ActiveGemsCount = other.ActiveGemsCount;
            // Takes the other instance's list reference rather than merging it.
            ActivatedSlots = other.ActivatedSlots;
            user.Gem.OnChanged.Enqueue();
        }

        public int CalcHash()
        {
            int hash = NextObjectId.GetHashCode();
            // Each field's hash is mixed in by multiplying by 397 and then XOR-ing, so field order
            // changes the result.
            hash = hash * 397 ^ this.Gems.CalcHash(g => g.CalcHash());
            hash = hash * 397 ^ ActiveGems.CalcHash(g => g.CalcHash());
            // A null count contributes 0.
            hash = hash * 397 ^ (ActiveGemsCount.HasValue ? ActiveGemsCount.GetHashCode() : 0);
            hash = hash * 397 ^ (ActivatedSlots == null ? 0 : ActivatedSlots.CalcHash(i => i));
            return hash;
        }
    }
}
