/*
 * Serialized static limit on how many kits can be bought per day, up to a given user level.
 */
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class ResourcesKitLimit
    {
        [JsonAttribute("l")] public int UpperUserLevel;
        [JsonAttribute("d")] public int MaxKitsBoughtPerDay;
    }
}
