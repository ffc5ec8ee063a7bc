/*
 * Requests, under "Rating.Get", the rating for a period and count, and also passes the period to
 * the RatingCmd base.
 */
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Ratings
{
  public class GetRatingCmd : RatingCmd
  {
    public GetRatingCmd(RatingPeriod period, int count) : base(period)
    {
      Init("Rating.Get", new Input
      {
        RatingPeriod = period,
        Count = count
      });
    }
  }
}
