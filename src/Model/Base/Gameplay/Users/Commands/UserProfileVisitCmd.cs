/*
 * Sends a VisitUserProfile request for one user in a given segment and, on success, refreshes the
 * cached user and alliance notes from the reply. The reply also carries experience, achievements,
 * rating points per category and days played, which OnOk does not use.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Achievements;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using Assets.Serialization;


namespace Assets.Model.Base.Gameplay.Users.Commands
{
  public class UserProfileVisitCmd : GameCmd<long, UserProfileVisitCmd.Output>
  {
    public UserProfileVisitCmd(long userId, int segmentId)
    {
      // The user id is the request's only argument; SetSegment is chained on the object Init
      // returns, so Init has to run first.
      Init("VisitUserProfile", userId)
        .SetSegment(segmentId);
    }

    protected override void OnOk(Output result)
    {
      AppModel.UserNotes.Update(result.UserNote);
      AppModel.AllianceNotes.Update(result.AllianceNote);
    }

    /// <summary>
    /// Each Json attribute maps a short reply key to a field, so these keys must match what the
    /// server sends.
    /// </summary>
    public class Output
    {
      [Json("t")] public UserNote UserNote;
      [Json("e")] public AllianceNote AllianceNote;
      [Json("x")] public long Experience;
      [Json("a")] public List<Achievement> Achievements;
      [Json("ra")] public long RatingAttackerPoints;
      [Json("rd")] public long RatingDefenderPoints;
      [Json("rr")] public long RatingRobberPoints;
      [Json("ro")] public long RatingOccupantPoints;
      [Json("rb")] public long RatingRaidsPoints;
      [Json("d")] public long PlayedDays;
    }
  }
}
