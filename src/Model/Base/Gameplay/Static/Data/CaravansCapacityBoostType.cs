/*
 * Serialized static definition of a caravan capacity boost: its type id, resource price, period
 * and the boost value it applies.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class CaravansCapacityBoostType
    {
        [JsonAttribute("i")] public CaravansCapacityBoostTypeId TypeId;
        [JsonAttribute("r")] public Resources Price;
        [JsonAttribute("p")] public double Period;
        [JsonAttribute("b")] public int BoostValue;
    }
}
