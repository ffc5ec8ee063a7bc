using System.Collections.Generic;
using System.Linq;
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
    /// Without updateNotes the notes only come back in the response and the shared cache keeps
    /// its own, as for users of another cluster.
    /// </summary>
    public UserGetNotesCmd(IEnumerable<string> userSocialIds, bool updateNotes)
      : this(userSocialIds)
    {
      _updateNotes = updateNotes;
    }

    private readonly bool _updateNotes = true;

    /// <summary>
    /// Sends the request to the first segment of the given cluster instead of the current one.
    /// </summary>
    public UserGetNotesCmd SetCluster(int clusterId)
    {
      var clusters = AppModel.Settings.AuthServer.Clusters;
      var cluster = clusters != null ? clusters.FirstOrDefault(c => c.Id == clusterId) : null;
      if (cluster != null && cluster.SegmentAddresses != null && cluster.SegmentAddresses.Count > 0)
        Request.SetAddress(cluster.SegmentAddresses[0]);
      return this;
    }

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
