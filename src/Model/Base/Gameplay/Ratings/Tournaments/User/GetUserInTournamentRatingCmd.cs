/*
 * Requests the user's own standing in one tournament, sending only the prototype id; unlike
 * TournamentsRatingsCmd, nothing is stored on success.
 */
using Assets.Model.Network.GameServer;
using Assets.Model.Gameplay.Ratings;
namespace Assets.Model.Base.Gameplay.Ratings.Tournaments.User
{

    public class GetUserInTournamentRatingCmd : GameCmd<int, RatingOutput>
    {
        public GetUserInTournamentRatingCmd(int prototypeId)
        {
            this.Init("Rating.GetUserInTournamentRating", prototypeId);
        }

        protected override void OnOk(RatingOutput result)
        {
        }
    }
}
