/*
 * Game server command contract: an ICmd and an IHttpCmd with a typed request and response, a
 * settable session number, an IgnoreSession flag, and an analytics event category.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Network.GameServer.Utils;
using Assets.Model.Base.Network.HttpServer;
using Assets.Model.Common.Analytics;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.HttpServer;

namespace Assets.Model.Base.Network.GameServer {
  public interface IGameCmd: ICmd, IHttpCmd {
    GameRequest Request { get; }
    GameResponse Response { get; }
    int Session { get; set; }
    bool IgnoreSession { get; }
    EventCategory Category { get; }
  }

  /// <summary>
  /// A user edit that can be executed, undone or cancelled, and that may block the UI.
  /// </summary>
  public interface IUserEditCmdQueueable {
    bool IsUiBlocker { get; }

    void ExecuteImpl();

    void UndoImpl();

    void CancelImpl();
  }
}
