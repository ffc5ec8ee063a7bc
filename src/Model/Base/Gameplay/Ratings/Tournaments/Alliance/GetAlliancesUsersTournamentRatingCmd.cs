namespace Assets.Model.Base.Gameplay.Ratings.Tournaments.Alliance
{
    /// <summary>
    /// Leaderboard of one alliance's members, limited to count entries.
    /// </summary>
    public class GetAlliancesUsersTournamentRatingCmd : TournamentsRatingsCmd
    {
        public GetAlliancesUsersTournamentRatingCmd(int count, int prototypeId, long allianceId)
            : base(
            "Rating.GetAlliancesUsersTournamentRating",
            new Input { PrototypeId = prototypeId, AllianceId = (int)allianceId, Count = count })
        {
        }
    }
}
