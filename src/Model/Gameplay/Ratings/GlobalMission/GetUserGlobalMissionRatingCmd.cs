/*
 * Gets the user's own global mission position and points under "Rating.GetUserGlobalMissionRating"
 * and passes both to UpdateGlobalMission.
 */
using System;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Ratings.GlobalMission
{
  public class GetUserGlobalMissionRatingCmd : GameCmd<GetUserGlobalMissionRatingCmd.Output>
  {
    public class Output
    {
      [Json("p")]
      public int Position;
      [Json("i")]
      public long Points;

      public Output()
      {
      }
    }

    public GetUserGlobalMissionRatingCmd()
    {
      Init("Rating.GetUserGlobalMissionRating");
    }

    /// <summary>
    /// Returns true only when an earlier global mission update time exists and is no older than
    /// UserRatingUpdateTimeout, the same limit the user rating command uses. Unlike the single
    /// prize command, it does not fill Response here.
    /// </summary>
    protected override bool OnStarting()
    {
      if (!AppModel.Ratings.LastGlobalMissionUpdate.HasValue)
      {
        return false;
      }

      var now = (DateTime?) AppModel.ServerTime.UtcNow;
      var concurrencyTimeout = (now - AppModel.Ratings.LastGlobalMissionUpdate);

      if (concurrencyTimeout.HasValue && concurrencyTimeout.Value > AppModel.Ratings.UserRatingUpdateTimeout)
      {
        return false;
      }

      return true;
    }

    protected override void OnOk(Output result)
    {
      if (result == null)
      {
        return;
      }
      AppModel.Ratings.UpdateGlobalMission(result.Position, result.Points);
    }
  }
}
