/*
 * Sends "Rating.GetPvPUserTopRating" with no input and stores the result under the all-time
 * period.
 */
using Assets.Model.Network.GameServer;

namespace Assets.Model.Gameplay.Ratings.PvP
{
  public class GetPvPUserTopRatingCmd : GameCmd<RatingOutput>
  {
    public GetPvPUserTopRatingCmd()
    {
      Init("Rating.GetPvPUserTopRating");
    }

    protected override void OnOk(RatingOutput result)
    {
      AppModel.Ratings.Update(RatingPeriod.AllTime, result);
    }
  }
}
