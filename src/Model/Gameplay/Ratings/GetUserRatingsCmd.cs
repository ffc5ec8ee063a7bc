/*
 * Gets one user's ratings with positions under "Rating.GetUserRatingsWithPosition" and stores the
 * answer by user id; a null answer is ignored.
 */
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using System;

namespace Assets.Model.Gameplay.Ratings
{
  public class GetUserRatingsCmd : GameCmd<long, UserRatingsOutput>
  {
    private readonly long _userId;

    public GetUserRatingsCmd(long userId)
    {
      _userId = userId;
      Init("Rating.GetUserRatingsWithPosition", userId);
    }

    /// <summary>
    /// Returns true only when the user's all-time entry is cached and its age does not exceed
    /// UserRatingUpdateTimeout. An age exactly equal to the timeout still counts as fresh. Casting
    /// now to DateTime? makes the subtraction nullable, so a null operand gives no age and passes
    /// the check.
    /// </summary>
    protected override bool OnStarting()
    {
      var cahedRatings = AppModel.Ratings[_userId, RatingPeriod.AllTime];
      if (cahedRatings == null)
      {
        return false;
      }

      var now = (DateTime?) AppModel.ServerTime.UtcNow;
      var concurrencyTimeout = (now - cahedRatings.LastUpdateTime);

      if (concurrencyTimeout.HasValue && concurrencyTimeout.Value > AppModel.Ratings.UserRatingUpdateTimeout)
      {
        return false;
      }

      return true;
    }

    protected override void OnOk(UserRatingsOutput result)
    {
      if (result == null)
      {
        return;
      }
      AppModel.Ratings.Update(_userId, result);
    }
  }
}
