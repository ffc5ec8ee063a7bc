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

    /// <summary>
    /// With updateNotes false the notes are only handed to the caller (for a user of another
    /// cluster or session), not put in the shared cache.
    /// </summary>
    public UserGetNotesCmd(IEnumerable<string> userSocialIds, bool updateNotes)
      : this(userSocialIds)
    {
      _updateNotes = updateNotes;
    }

    private readonly bool _updateNotes = true;

    protected override void OnOk(Output result)
    {
      if (_updateNotes && result != null && result.Notes != null)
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
