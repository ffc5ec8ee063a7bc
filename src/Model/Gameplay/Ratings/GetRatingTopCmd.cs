/*
 * Loads part of one rating top for a type and period under "Rating.GetTop", sending the entity id,
 * points, move and count. OnOk stores the top items under the requested period and type. Any
 * additional items are stored under UserRaids for the same period, whatever type was requested.
 * The four note lists go to two stores: UserNotes and AllianceOwners are user notes, and
 * UserAlliances and AllianceNotes are alliance notes.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Ratings
{
  public class GetRatingTopCmd : GameCmd<GetRatingTopCmd.Input, GetRatingTopCmd.Output>
  {
    public class Input
    {
      [Json("t")]
      public RatingType RatingType;
      [Json("r")]
      public RatingPeriod RatingPeriod;
      [Json("u")]
      public long EntityId;
      [Json("p")]
      public long Points;
      [Json("m")]
      public int Move;
      [Json("c")]
      public int Count;

      public Input()
      {
      }
    }

    public class Output
    {
      [Json("t")]
      public List<RatingItem> TopItems;
      [Json("d")]
      public List<RatingItem> AdditionalItems;
      [Json("u")]
      public List<UserNote> UserNotes;
      [Json("x")]
      public List<AllianceNote> UserAlliances;
      [Json("a")]
      public List<AllianceNote> AllianceNotes;
      [Json("o")]
      public List<UserNote> AllianceOwners;

      public Output()
      {
      }
    }
    /// <summary>
    /// Kept because Output carries neither the type nor the period that OnOk files the items under.
    /// </summary>
    private readonly RatingType _type;
    private readonly RatingPeriod _period;

    public GetRatingTopCmd(RatingType type, RatingPeriod period, long entityId, long points, int move, int count)
    {
      _type = type;
      _period = period;
      Init("Rating.GetTop", new Input
      {
        RatingType = type,
        RatingPeriod = period,
        EntityId = entityId,
        Points = points,
        Move = move,
        Count = count
      });
    }

    protected override void OnOk(Output result)
    {
      AppModel.Ratings.Update(_period, _type, new RatingTop { Items = result.TopItems });

      // Additional items are optional; when they are absent the UserRaids top is left untouched.
      if (result.AdditionalItems != null)
      {
        AppModel.Ratings.Update(_period, RatingType.UserRaids, new RatingTop { Items = result.AdditionalItems });
      }

      AppModel.UserNotes.Update(result.UserNotes);
      AppModel.UserNotes.Update(result.AllianceOwners);
      AppModel.AllianceNotes.Update(result.UserAlliances);
      AppModel.AllianceNotes.Update(result.AllianceNotes);
    }
  }
}
