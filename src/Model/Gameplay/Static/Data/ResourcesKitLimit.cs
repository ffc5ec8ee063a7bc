/*
 * Daily cap on bought resource kits, tied to an upper user level.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class ResourcesKitLimit
	{
		[Json("l")]
		public int UpperUserLevel;

		[Json("d")]
		public int MaxKitsBoughtPerDay;
	}
}
