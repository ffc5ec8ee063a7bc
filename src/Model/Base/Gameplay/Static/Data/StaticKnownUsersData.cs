/*
 * Limits for mates, enemies, favourites, robberies, resource flow and caravans, each a plain field
 * read from a short JSON key with no logic here.
 */
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticKnownUsersData
    {
        #region serialization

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

        /// <summary>
        /// Stored as a double, so fractional hours are allowed.
        /// </summary>
        [Json("ru")]
        public double RobberyCountUpdateHours;

        [Json("rp")]
        public double MinRobbedResourcesPercentage;

        [Json("u")]
        public double UserResourcesFlowLimit;

        /// <summary>
        /// Unlike the hour fields, this period is a whole number of days.
        /// </summary>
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

        #endregion
    }
}
