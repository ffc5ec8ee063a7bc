/*
 * Static bonus definition: an id and the resources it rewards.
 */
using Assets.Model.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class BonusType
	{
		[Json("i")]
		public int Id;

		[Json("r")]
		public Resources Reward;
	}
}
