namespace Assets.Model.Base.Gameplay.Ratings.Tournaments.SperLeague
{
    /// <summary>
    /// Super league leaderboard, limited to count entries; the user's league goes along.
    /// </summary>
    public class GetSuperLeagueTournamentRatingCmd : TournamentsRatingsCmd
    {
        public GetSuperLeagueTournamentRatingCmd(int prototypeId, int league, int count)
            : base(
            "Rating.GetSuperLeagueTournamentRating", new Input { PrototypeId = prototypeId, League = league, Count = count })
        {
        }
    }
}
