/*
 * Sends "Rating.GetGlobalMissionUserTopRating" with no input and stores the returned rating under
 * the all-time period.
 */
using Assets.Model.Network.GameServer;

namespace Assets.Model.Gameplay.Ratings.GlobalMission
{
  public class GetGlobalMissionUserTopRatingCmd : GameCmd<RatingOutput>
  {
    public GetGlobalMissionUserTopRatingCmd()
    {
      Init("Rating.GetGlobalMissionUserTopRating");
    }

    protected override void OnOk(RatingOutput result)
    {
      AppModel.Ratings.Update(RatingPeriod.AllTime, result);
    }
  }
}
