/*
 * Static daily and total limits on cyborg creation, including creation for other users.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticCyborgData
	{
		[Json("c")]
		public int CyborgsCreatedDailyLimit;

		[Json("f")]
		public int CyborgsCreatedForOtherUsersDailyLimit;

		[Json("l")]
		public int CyborgsLimit;
	}
}
