/*
 * Describes the wire shape of a ratings reply: four categories, each with places and points for
 * last week, this week and all time, under short JSON keys. The keys are scoped to each class, so
 * "a" means the attacker category in UserRatingsOutput but the last-week place in UserRating.
 */
namespace Assets.Model.Base.Gameplay.Ratings
{
    using Assets.Serialization;

    public class UserRatingsOutput
    {
        [JsonAttribute("a")]
        public UserRating AttackerRating;
        [JsonAttribute("d")]
        public UserRating DefenderRating;
        [JsonAttribute("r")]
        public UserRating RobberRating;
        [JsonAttribute("b")]
        public UserRating RaidsRating;
    }

    public class UserRating
    {
        [JsonAttribute("o")]
        public long LastWeekPoints;
        [JsonAttribute("a")]
        public int LastWeekPlace;
        [JsonAttribute("n")]
        public long AllTimePoints;
        [JsonAttribute("e")]
        public int AllTimePlace;
        [JsonAttribute("p")]
        public long ThisWeekPoints;
        [JsonAttribute("l")]
        public int ThisWeekPlace;
    }
}
