/*
 * Requests from the server, under "Rating.FindAlliance", the alliance rating around one alliance,
 * sending the alliance id and a count. On success the returned tops are stored as the all-time
 * rating. The week times and the user and alliance notes are also merged into the shared model.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Gameplay.Alliances;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Ratings
{
  public class FindAllianceRatingCmd : GameCmd<FindAllianceRatingCmd.Input, FindAllianceRatingCmd.Output>
  {
    public class Input
    {
      /// <summary>
      /// The Json attributes give the short key each field has on the wire; changing a key changes
      /// the message format.
      /// </summary>
      [Json("a")]
      public long AllianceId;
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
      [Json("a")]
      public List<AllianceNote> AllianceNotes;

      public Output()
      {
      }
    }

    public FindAllianceRatingCmd(long allianceId, int count)
    {
      Init("Rating.FindAlliance", new Input
      {
        AllianceId = allianceId,
        Count = count
      });
    }

    protected override void OnOk(Output result)
    {
      AppModel.Ratings.Update(RatingPeriod.AllTime, result.Tops);
      // UpdateTime takes last week first and this week second, the reverse of the order of the
      // Output fields.
      AppModel.Ratings.UpdateTime(result.LastWeekRatingTime, result.ThisWeekRatingTime);

      AppModel.UserNotes.Update(result.UserNotes);
      AppModel.AllianceNotes.Update(result.AllianceNotes);
    }
  }
}
