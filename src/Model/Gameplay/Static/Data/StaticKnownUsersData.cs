/*
 * Holds limits read from JSON for a user's known-user lists (mates, enemies, clan enemies,
 * favorites). It also holds robbery counts and their refresh period, the resource flow limit and
 * its period, and daily caravan caps. The class only carries these numbers and applies no checks
 * of its own.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticKnownUsersData
	{
		[Json("f")]
		public int MatesLimit;

		[Json("e")]
		public int EnemiesLimit;

		[Json("b")]
		public int ClanEnemiesLimit;

		[Json("x")]
		public int FavoriteUsersLimit;

		[Json("a")]
		public int MaxExtraFavoriteUsersLimit;

		[Json("r")]
		public int UserRobberyLimit;

		[Json("ru")]
		public double RobberyCountUpdateHours;

		[Json("rp")]
		public double MinRobbedResourcesPercentage;

		[Json("u")]
		public double UserResourcesFlowLimit;

		[Json("p")]
		public int UserResourceFlowLimitPeriodDays;

		[Json("l")]
		public int ResourcesFlowItemsLimit;
		
		[Json("rt")]
		public int ResourceCaravansUserDailyLimit;

		[Json("rc")]
		public int ResourceCaravansTotalDailyLimit;

		[Json("dt")]
		public int DrawingCaravansTotalDailyLimit;

		[Json("c")]
		public int MaxCaravansCapacityBoost;
	}
}
