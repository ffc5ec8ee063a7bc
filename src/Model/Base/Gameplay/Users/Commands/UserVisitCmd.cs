/*
 * Requests a visit to the user that a note describes, sending the note's id and segment, and on
 * success updates only the cached alliance note. The user id and the social and game data in the
 * reply are not applied here.
 */
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using Assets.Serialization;


namespace Assets.Model.Base.Gameplay.Users.Commands
{
  public class UserVisitCmd : GameCmd<long, UserVisitCmd.Output>
  {
    public UserVisitCmd(UserNote note)
    {
      // Unlike the profile command, this one takes both the user id and the segment from the note.
      Init("VisitUser2", note.Id)
        .SetSegment(note.SegmentId);
    }

    protected override void OnOk(Output result)
    {
      AppModel.AllianceNotes.Update(result.AllianceNote);
    }

    public class Output
    {
      [Json("i")] public long UserId;
      [Json("s")] public UserSocialData SocialData;
      [Json("g")] public UserGameData GameData;
      [Json("a")] public AllianceNote AllianceNote;
    }
  }
}
