/*
 * Requests, under "Rating.GetPvPRating", the PvP rating for a league and count, optionally for a
 * single PvP prototype. As with the global mission rating, the result is stored as the all-time
 * rating.
 */
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Ratings.PvP
{
  public class GetPvPRatingCmd : GameCmd<GetPvPRatingCmd.Input, RatingOutput>
  {
    public class Input
    {
      [Json("i")]
      public int? PvPPrototypeId;

      [Json("l")]
      public int League;
      [Json("c")]
      public int Count;

      public Input()
      {
      }
    }


    public GetPvPRatingCmd(int league, int count, int? prototypeId = null)
    {
      Init("Rating.GetPvPRating", new Input
        {
          PvPPrototypeId = prototypeId,
          Count = count,
          League = league
        });
    }

    protected override void OnOk(RatingOutput result)
    {
      AppModel.Ratings.Update(RatingPeriod.AllTime, result);
    }
  }
}
