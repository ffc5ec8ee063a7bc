/*
 * Serialized static record pairing a bonus id with the resources it rewards.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class BonusType
    {
        [JsonAttribute("i")] public int Id = 0;
        [JsonAttribute("r")] public Resources Reward;
    }
}
