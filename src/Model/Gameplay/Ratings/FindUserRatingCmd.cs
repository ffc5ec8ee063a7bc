/*
 * Asks the server, under "Rating.FindUser", for the user rating around one user for a chosen
 * period. The period is kept in a field because Output does not carry it. OnOk updates the week
 * times first, then files the returned tops under the period that was requested, then merges the
 * user notes.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Ratings
{
  public class FindUserRatingCmd : GameCmd<FindUserRatingCmd.Input, FindUserRatingCmd.Output>
  {
    public class Input
    {
      [Json("r")]
      public RatingPeriod RatingPeriod;
      [Json("u")]
      public long UserId;
      [Json("c")]
      public int Count;

      public Input()
      {
      }
    }

    public class Output
    {
      [Json("c")]
      public DateTime? ThisWeekRatingTime;
      [Json("l")]
      public DateTime? LastWeekRatingTime;
      [Json("t")]
      public Dictionary<RatingType, RatingTop> Tops;
      [Json("u")]
      public List<UserNote> UserNotes;
    
      public Output()
      {
      }
    }

    private readonly RatingPeriod _period;

    public FindUserRatingCmd(RatingPeriod period, long userId, int count)
    {
      _period = period;
      Init("Rating.FindUser", new Input
      {
        RatingPeriod = period,
        UserId = userId,
        Count = count
      });
    }

    protected override void OnOk(Output result)
    {
      AppModel.Ratings.UpdateTime(result.LastWeekRatingTime, result.ThisWeekRatingTime);
      // The tops are filed under the requested period, not under AllTime as in the alliance
      // searches.
      AppModel.Ratings.Update(_period, result.Tops);
      AppModel.UserNotes.Update(result.UserNotes);
    }
  }
}
