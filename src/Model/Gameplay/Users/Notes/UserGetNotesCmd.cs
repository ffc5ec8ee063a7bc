using System.Collections.Generic;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Users.Notes
{
  /// <summary>
  /// Requests profile notes by user ids or by social ids; a reply with notes updates the shared
  /// note cache.
  /// </summary>
  public class UserGetNotesCmd : GameCmd<UserGetNotesCmd.Input, UserGetNotesCmd.Output>
  {
    public UserGetNotesCmd(IEnumerable<long> userIds)
    {
      Init(
        "GetUserNotes",
        new Input
          {
            UserIds = userIds
          });
    }

    public UserGetNotesCmd(IEnumerable<string> userSocialIds)
    {
      Init(
        "GetUserNotes",
        new Input
          {
            UserSocialIds = userSocialIds
          });
    }

    protected override void OnOk(Output result)
    {
      if (result != null && result.Notes != null)
      {
        AppModel.UserNotes.Update(result.Notes);
      }
    }

    public class Input
    {
      /// <summary>
      /// Short JSON keys form the wire format; renaming them breaks the exchange with the server.
      /// </summary>
      [Json("u")]
      public IEnumerable<long> UserIds;

      [Json("s")]
      public IEnumerable<string> UserSocialIds;
    }

    public class Output
    {
      [Json("z")]
      public List<UserNote> Notes;
    }
  }
}
