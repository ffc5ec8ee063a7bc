/*
 * Shows one target server with the player's note for it. Click asks the login flow to restart into
 * that cluster and then closes the popup. Both Set and Click do nothing when the state has no
 * server.
 */
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Login;
using Assets.ViewModel.Base.Forms.Settings;
using Assets.ViewModel.Forms.Settings;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Common.Settings;

namespace Assets.ViewModel.Base.Popups
{
	public class ServerSwitchingPopupContext : PopupContext<ServerSwitchingPopupContext.State>
	{
		public class State
		{
			public UserNote Note;
			public GameCluster ServerInfo;
		}

		public readonly ServerInfoContext ServerInfo = new ServerInfoContext();

		protected override void Set()
		{
			if (CurrentState.ServerInfo == null)
				return;

			ServerInfo.Set(CurrentState.ServerInfo, CurrentState.Note);
		}

		public void Click()
		{
			if (CurrentState.ServerInfo == null)
				return;

			// The restart is requested before the popup closes.
			AppViewModel.Login.RequestRestart(LoginParams.Cluster(CurrentState.ServerInfo.Id));
			OnClose();
		}

		public void OnClose()
		{
			Close(false);
		}
	}
}
