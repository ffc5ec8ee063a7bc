/*
 * Requests the user's own place in a tournament's group league by prototype id alone; the reply is
 * returned to the caller and not stored here.
 */
using Assets.Model.Network.GameServer;
using Assets.Model.Gameplay.Ratings;
namespace Assets.Model.Base.Gameplay.Ratings.Tournaments.UserGroups
{

    public class GetUserInGroupsTournamentRatingCmd : GameCmd<int, RatingOutput>
    {
        public GetUserInGroupsTournamentRatingCmd(int prototypeId)
        {
            this.Init("Rating.GetUserInGroupLeagueTournamentRating", prototypeId);
        }

        protected override void OnOk(RatingOutput result)
        {
        }
    }
}
