/*
 * Gets the user's own PvP position and points under "Rating.GetUserPvPRating". OnStarting follows
 * the same freshness rule as the global mission command, based here on LastPvpUpdate and
 * UserRatingUpdateTimeout.
 */
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using System;
using UserPrize = Assets.Model.Base.Gameplay.Common.UserPrize;

namespace Assets.Model.Gameplay.Ratings.PvP
{
  public class GetUserPvPRatingCmd : GameCmd<GetUserPvPRatingCmd.Output>
  {
    public class Output
    {
      [Json("p")]
      public int Pos;
      [Json("i")]
      public long Points;
      [Json("b")]
      public UserPrize Prize;

      public Output()
      {
      }
    }

    public GetUserPvPRatingCmd()
    {
      Init("Rating.GetUserPvPRating");
    }

    protected override bool OnStarting()
    {
      if (!AppModel.Ratings.LastPvpUpdate.HasValue)
      {
        return false;
      }

      var now = (DateTime?)AppModel.ServerTime.UtcNow;
      var concurrencyTimeout = (now - AppModel.Ratings.LastPvpUpdate);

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
      // Only the position and points are stored; the Prize in the output is not passed on here.
      AppModel.Ratings.UpdatePvp(result.Pos, result.Points);
    }
  }
}
