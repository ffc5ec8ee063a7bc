using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticKnownUsersData
	{
		[Json(Key = "f")]
		public int MatesLimit;

		[Json(Key = "e")]
		public int EnemiesLimit;

		[Json(Key = "b")]
		public int ClanEnemiesLimit;

		[Json(Key = "x")]
		public int FavoriteUsersLimit;

		[Json(Key = "a")]
		public int MaxExtraFavoriteUsersLimit;

		[Json(Key = "r")]
		public int UserRobberyLimit;

		[Json(Key = "ru")]
		public double RobberyCountUpdateHours;

		[Json(Key = "rp")]
		public double MinRobbedResourcesPercentage;

		[Json(Key = "u")]
		public double UserResourcesFlowLimit;

		[Json(Key = "p")]
		public int UserResourceFlowLimitPeriodDays;

		[Json(Key = "l")]
		public int ResourcesFlowItemsLimit;
		
		[Json(Key = "rt")]
		public int ResourceCaravansUserDailyLimit;

		[Json(Key = "rc")]
		public int ResourceCaravansTotalDailyLimit;

		[Json(Key = "dt")]
		public int DrawingCaravansTotalDailyLimit;

		[Json(Key = "c")]
		public int MaxCaravansCapacityBoost;
	}
}
