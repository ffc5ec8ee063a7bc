/*
 * Serialized static resource kit offer: an id, the FromLevel and ToLevel user level bounds, the
 * price, and the resources granted.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class ResourcesKit
    {
        [JsonAttribute("i")] public int Id;
        [JsonAttribute("l")] public int FromLevel;
        [JsonAttribute("t")] public int ToLevel;

        [JsonAttribute("p")] public Resources Price;
        [JsonAttribute("r")] public Resources Resources;
    }
}
