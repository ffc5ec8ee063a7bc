using System;
using System.Collections.Generic;
using Assets.Model.Gameplay;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Effects
{
    /// <summary>
    /// One effect of one type on its owner, with its current state (power and end time).
    /// </summary>
    public class EffectItem
    {
        [JsonAttribute("o")] public long OwnerUserId;
        [JsonAttribute("t")] public EffectTypeId TypeId;
        [JsonAttribute("a")] public EffectState ActiveState;
    }

    public class EffectState
    {
        [JsonAttribute("s")] public StateEffectOrderId StateOrderId;
        [JsonAttribute("p")] public double? Power;
        [JsonAttribute("f")] public DateTime Since;
        [JsonAttribute("u")] public DateTime Until;
    }

    /// <summary>
    /// The effect part of a user's or location's game data.
    /// </summary>
    public class EffectData : IUpdatable<EffectData>
    {
        [JsonAttribute("e")] public List<EffectItem> EffectItems;

        public void Update(UserEditContext user, EffectData other)
        {
            EffectItems = other.EffectItems;
            user.Effect.OnEffectsChanged.Enqueue();
        }

        public int CalcHash()
        {
            return EffectItems == null ? 0 : UpdatableUtils.CalcHash(EffectItems, e =>
                ((int)e.TypeId * 397 ^ e.OwnerUserId.GetHashCode()) * 397
                ^ (e.ActiveState == null ? 0 : e.ActiveState.Until.GetHashCode()));
        }
    }
}
