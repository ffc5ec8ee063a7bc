/*
 * Turns a server ratings reply into a snapshot for one period, covering four categories that each
 * hold a place and a point total. The constructor is private, so FromOutput is the only way to get
 * a UserRatings. FromOutput picks one of three copy helpers by period, and each helper reads the
 * matching place and points fields from every category of the reply. Each snapshot is stamped with
 * the server time at creation.
 */
using System;
using Assets.Model.Gameplay.Ratings;


namespace Assets.Model.Base.Gameplay.Ratings
{
    using  Common;

    
    /// <summary>
    /// One category's standing in a single period. A new entity starts at place 0 and 0 points
    /// until a FromOutput helper fills it.
    /// </summary>
    public class UserRatingEntity
    {
        public UserRatingEntity()
        {
        }

        public long Points { get; set; }

        public int Place { get; set; }
    }

    public class UserRatings
    {
        /// <summary>
        /// All four entities are created here, so the helpers can assign their fields directly
        /// without null checks.
        /// </summary>
        private UserRatings()
        {
            this.AttackerRating = new UserRatingEntity();
            this.DefenderRating = new UserRatingEntity();
            this.RobberRating = new UserRatingEntity();
            this.RaidsRating = new UserRatingEntity();
            // Uses the server clock rather than the device clock. The property is nullable, but
            // its private setter is only called here, so it always has a value.
            this.LastUpdateTime = AppModel.ServerTime.UtcNow;
        }

        public UserRatingEntity AttackerRating { get; private set; }

        public UserRatingEntity DefenderRating { get; private set; }

        public UserRatingEntity RobberRating { get; private set; }
        
        public UserRatingEntity RaidsRating { get; private set; }

        /// <summary>
        /// The time at which this snapshot was built from a reply.
        /// </summary>
        public DateTime? LastUpdateTime { get; private set; }
        
        /// <summary>
        /// Example: ThisWeek reads ThisWeekPlace and ThisWeekPoints from each of the four
        /// categories. The reply and all four of its categories must be non-null, because every
        /// helper dereferences each one.
        /// </summary>
        public static UserRatings FromOutput(RatingPeriod period, UserRatingsOutput commandResult)
        {
            switch (period)
            {
                case RatingPeriod.LastWeek:
                    return FromOutputLastTime(commandResult);
                case RatingPeriod.ThisWeek:
                    return FromOutputThisTime(commandResult);
                case RatingPeriod.AllTime:
                    return FromOutputAllTime(commandResult);
                default:
                    // Reached only by an enum value outside the three handled periods, such as an
                    // integer cast to RatingPeriod.
                    throw new ArgumentException("unknown rating period", "period");
            }
        }

        /// <summary>
        /// Copies the all-time place and points from every category.
        /// </summary>
        private static UserRatings FromOutputAllTime(UserRatingsOutput result)
        {
            var userRatings = new UserRatings();
            
            userRatings.AttackerRating.Place = result.AttackerRating.AllTimePlace;
            userRatings.AttackerRating.Points = result.AttackerRating.AllTimePoints;
            userRatings.DefenderRating.Place = result.DefenderRating.AllTimePlace;
            userRatings.DefenderRating.Points = result.DefenderRating.AllTimePoints;
            userRatings.RobberRating.Place = result.RobberRating.AllTimePlace;
            userRatings.RobberRating.Points = result.RobberRating.AllTimePoints;
            userRatings.RaidsRating.Place = result.RaidsRating.AllTimePlace;
            userRatings.RaidsRating.Points = result.RaidsRating.AllTimePoints;

            return userRatings;
        }

        /// <summary>
        /// Copies the this-week place and points from every category.
        /// </summary>
        private static UserRatings FromOutputThisTime(UserRatingsOutput result)
        {
            var userRatings = new UserRatings();
            
            userRatings.AttackerRating.Place = result.AttackerRating.ThisWeekPlace;
            userRatings.AttackerRating.Points = result.AttackerRating.ThisWeekPoints;
            userRatings.DefenderRating.Place = result.DefenderRating.ThisWeekPlace;
            userRatings.DefenderRating.Points = result.DefenderRating.ThisWeekPoints;
            userRatings.RobberRating.Place = result.RobberRating.ThisWeekPlace;
            userRatings.RobberRating.Points = result.RobberRating.ThisWeekPoints;
            userRatings.RaidsRating.Place = result.RaidsRating.ThisWeekPlace;
            userRatings.RaidsRating.Points = result.RaidsRating.ThisWeekPoints;

            return userRatings;
        }

        /// <summary>
        /// Copies the last-week place and points from every category.
        /// </summary>
        private static UserRatings FromOutputLastTime(UserRatingsOutput result)
        {
            var userRatings = new UserRatings();

            userRatings.AttackerRating.Place = result.AttackerRating.LastWeekPlace;
            userRatings.AttackerRating.Points = result.AttackerRating.LastWeekPoints;
            userRatings.DefenderRating.Place = result.DefenderRating.LastWeekPlace;
            userRatings.DefenderRating.Points = result.DefenderRating.LastWeekPoints;
            userRatings.RobberRating.Place = result.RobberRating.LastWeekPlace;
            userRatings.RobberRating.Points = result.RobberRating.LastWeekPoints;
            userRatings.RaidsRating.Place = result.RaidsRating.LastWeekPlace;
            userRatings.RaidsRating.Points = result.RaidsRating.LastWeekPoints;

            return userRatings;
        }
    }
}
