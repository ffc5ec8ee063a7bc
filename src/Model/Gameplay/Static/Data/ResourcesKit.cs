/*
 * Static definition of a resource kit for user levels FromLevel to ToLevel, with its price and
 * contents.
 */
using Assets.Model.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class ResourcesKit
	{
		[Json("i")]
		public int Id;

		[Json("l")]
		public int FromLevel;

		[Json("t")]
		public int ToLevel;

		[Json("p")]
		public Resources Price;

		[Json("r")]
		public Resources Resources;
	}
}
