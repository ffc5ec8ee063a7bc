/*
 * Serialized static definition of a resource conversion job: input resources, output resources,
 * the output resource type and an optional duration in hours.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Serialization;
using Assets.Model.Gameplay.Common;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class ResourcesConversionJobType
    {
        [JsonAttribute("i")] public int Id;
        [JsonAttribute("c")] public Resources InResources;
        [JsonAttribute("o")] public Resources OutResources;
        [JsonAttribute("d")] public double? DurationHours; // optional
        [JsonAttribute("t")] public ResourceTypeId OutResourceTypeId;
    }
}
