/*
 * Searches the alliance rating by name with paging, sent under "Rating.FindAlliances": IndexFrom
 * and MaxCount select the slice. The returned tops are filed as the all-time rating, and the week
 * times and notes are merged as well.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Ratings
{
  public class FindAlliancesRatingCmd : GameCmd<FindAlliancesRatingCmd.Input, FindAlliancesRatingCmd.Output>
  {
    public class Input
    {
      [Json("n")]
      public string Name;
      [Json("f")]
      public int IndexFrom;
      [Json("c")]
      public int MaxCount;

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
      [Json("a")]
      public List<AllianceNote> AllianceNotes;
      [Json("o")]
      public List<UserNote> AllianceOwners;

      public Output()
      {
      }
    }

    /// <summary>
    /// The count argument is sent as MaxCount.
    /// </summary>
    public FindAlliancesRatingCmd(string name, int indexFrom, int count)
    {
      Init("Rating.FindAlliances", new Input
        {
          Name = name,
          IndexFrom = indexFrom,
          MaxCount = count
        });
    }

    protected override void OnOk(Output result)
    {
      AppModel.Ratings.Update(RatingPeriod.AllTime, result.Tops);
      AppModel.Ratings.UpdateTime(result.LastWeekRatingTime, result.ThisWeekRatingTime);
      
      AppModel.AllianceNotes.Update(result.AllianceNotes);
      AppModel.UserNotes.Update(result.AllianceOwners);
    }
  }
}
