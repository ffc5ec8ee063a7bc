/*
 * Requests, under "Rating.GetAlliances", the alliance rating for a period and count; the period is
 * also passed to the RatingCmd base.
 */
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Ratings
{
  public class GetRatingAlliancesCmd : RatingCmd
  {
    public GetRatingAlliancesCmd(RatingPeriod period, int count)
      : base(period)
    {
      Init("Rating.GetAlliances", new Input
      {
        RatingPeriod = period,
        Count = count
      });
    }
  }
}
