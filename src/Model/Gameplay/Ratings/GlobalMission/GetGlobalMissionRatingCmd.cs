/*
 * Requests, under "Rating.GetGlobalMissionRating", the global mission rating for a league and
 * count, optionally for a single mission prototype. The result is stored as the all-time rating.
 */
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Ratings.GlobalMission
{
  public class GetGlobalMissionRatingCmd : GameCmd<GetGlobalMissionRatingCmd.Input, RatingOutput>
  {
    public class Input
    {
      [Json("i")]
      public int? GlobalMissionPrototypeId;
      [Json("l")]
      public int League;
      [Json("c")]
      public int Count;
    
      public Input() { }
    }

    /// <summary>
    /// Leaving globalMissionPrototype out leaves GlobalMissionPrototypeId null in the request.
    /// </summary>
    public GetGlobalMissionRatingCmd(int league, int count, int? globalMissionPrototype = null)
    {
      Init("Rating.GetGlobalMissionRating", new Input
        {
          GlobalMissionPrototypeId = globalMissionPrototype,
          League = league,
          Count = count
        });
    }

    protected override void OnOk(RatingOutput result)
    {
      AppModel.Ratings.Update(RatingPeriod.AllTime, result);
    }
  }
}
