/*
 * Static definition of a resource conversion job: input and output resources, an optional duration
 * in hours and the output resource type.
 */
using Assets.Model.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class ResourcesConversionJobType
	{
		[Json("i")]
		public int Id;

		[Json("c")]
		public Resources InResources;

		[Json("o")]
		public Resources OutResources;

		[Json("d")]
		public double? DurationHours;

		[Json("t")] public ResourceTypeId OutResourceTypeId;
	}
}
