/*
 * Requests a tournament's user rating with prototype id, league and count; the base class stores
 * the result under the all-time period.
 */
namespace Assets.Model.Base.Gameplay.Ratings.Tournaments.User
{
    public class GetUsersTournamentRatingCmd : TournamentsRatingsCmd
    {
        public GetUsersTournamentRatingCmd(int prototypeId, int league, int count)
            : base(
            "Rating.GetUsersTournamentRating", new Input { PrototypeId = prototypeId, League = league, Count = count })
        {
        }
    }
}
