/*
 * Requests a tournament rating for one user group, adding GroupId to prototype id, league and
 * count; the base class stores the result under the all-time period.
 */
namespace Assets.Model.Base.Gameplay.Ratings.Tournaments.UserGroups
{
    using Assets.Model.Network.GameServer;

    public class GetUserGroupsTournamentRatingCmd : TournamentsRatingsCmd
    {
        public GetUserGroupsTournamentRatingCmd(int prototypeId, int league, int groupId, int count)
            : base(
            "Rating.GetUserGroupsTournamentRating", 
            new Input { PrototypeId = prototypeId, League = league, Count = count, GroupId = groupId })
        {
        }
    }
}
