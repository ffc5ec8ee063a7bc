namespace Assets.Model.Base.Gameplay.Ratings.Tournaments.Alliance
{
    /// <summary>
    /// Alliance leaderboard for one league, limited to count entries.
    /// </summary>
    public class GetAlliancesTournamentRatingCmd : TournamentsRatingsCmd
    {
        public GetAlliancesTournamentRatingCmd(int league, int count, int prototypeId)
            : base(
            "Rating.GetAlliancesTournamentRating", new Input { PrototypeId = prototypeId, League = league, Count = count })
        {
        }
    }
}
