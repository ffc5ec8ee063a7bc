using System;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Effects
{
    /// <summary>
    /// The active effects shown with a note on the map.
    /// </summary>
    public class LightEffectItem
    {
        [JsonAttribute("o")] public long OwnerUserId;
        [JsonAttribute("t")] public EffectTypeId TypeId;
        [JsonAttribute("p")] public double? Power;
        [JsonAttribute("u")] public DateTime Until;
    }
}
