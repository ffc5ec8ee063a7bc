/*
 * Lets the player pick a game cluster, either to start a new game or to continue one. Set chooses
 * the texts from ViewState, shows the loading flag and requests cluster info. On success,
 * StartGetNotesCmd builds rows sorted by id, and SetSegmentsInfo clears the flag and fills
 * Servers. Choosing a row stores _selectedCluster and re-marks every row. OnOk hands that cluster
 * to the caller's callback. A failed request is dispatched as an auth error event, and dismissing
 * it returns to the authorization popup.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Events;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Common.Settings;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Gameplay.Login;
using Assets.Model.Base.Gameplay.Login.Commands;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Network.GameServer.Utils;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Settings;
using Assets.ViewModel.Forms.Settings;

namespace Assets.ViewModel.Base.Popups
{
	public class ServerSelectionPopupContext : PopupContext<ServerSelectionPopupContext.State>
	{
		public enum ViewState
		{
			NewGame,
			Countinue
		}
		
		public class State
		{
			public ViewState ViewState;
			public Action<GameCluster> OnClusterSelect;
		}
		
		private GameCluster _selectedCluster;
		
		public readonly StringProperty TitleText = new StringProperty();
		public readonly StringProperty DescriptionText = new StringProperty();
		public readonly BoolProperty IsClustersInfoLoading = new BoolProperty();
		public readonly ContextList<ServerSelectionItemContext> Servers = new ContextList<ServerSelectionItemContext>();

		protected override void Set()
		{
			// With no state, nothing is set and no request is sent.
			if (CurrentState == null)
				return;
			switch (CurrentState.ViewState)
			{
				case ViewState.NewGame:
					TitleText.SetLocalizedValue("forms-serverSelectionPopup-newGame_title");
					DescriptionText.SetLocalizedValue("forms-serverSelectionPopup-newGame_desc");
					break;
				case ViewState.Countinue:
					TitleText.SetLocalizedValue("forms-serverSelectionPopup-continue_title");
					DescriptionText.SetLocalizedValue("forms-serverSelectionPopup-continue_desc");
					break;
			}
			IsClustersInfoLoading.Set(true);
			new GetClustersInfoCmd()
				.IfOk(StartGetNotesCmd)
				.IfError(cmd => OnCommandError(cmd.Tag, cmd.FaultDto))
				.Execute();
		}

		private void OnItemChangeSelection(ServerSelectionItemContext item)
		{
			// UpdateSelection compares against this reference to flag the chosen row.
			_selectedCluster = item.ClusterInfo.ServerInfo;
			UpdateSelection();
		}
		
		public void OnOk()
		{
			// With no cluster chosen, a message box appears and the popup stays open. OnOk never
			// closes the popup itself; that is left to the callback.
			if (_selectedCluster == null)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-serverSelectionPopup-selectServerError"));
				return;
			}
			if (CurrentState.OnClusterSelect != null)
			{
				CurrentState.OnClusterSelect(_selectedCluster);
			}
		}

		public void OnCancel()
		{
			ClosePopup();
			AppViewModel.Popups.Open(PopupType.AuthorizationPopup, null);
		}

		private void UpdateSelection()
		{
			foreach (ServerSelectionItemContext server in Servers)
			{
				// Uses == on GameCluster instances, so only rows holding the stored instance are
				// marked.
				server.SetIsSelected(server.ClusterInfo.ServerInfo == _selectedCluster);
			}
		}
		
		private void StartGetNotesCmd()
		{
			List<GameCluster> clusters = AppModel.Auth.GetClusters();
			// Without cluster data it returns early, so IsClustersInfoLoading stays true and the
			// list stays empty.
			if (clusters == null)
				return;

			var servers = new List<ServerSelectionItemContext.Params>();
			// The returned list is sorted in place, ascending by Id.
			clusters.Sort((r, l) => r.Id.CompareTo(l.Id));
			foreach (GameCluster clusterInfo in clusters)
			{
				DeviceUser user = null;
				switch (CurrentState.ViewState)
				{
					case ViewState.NewGame:
						user = AppModel.Auth.GetGuest(clusterInfo.Id);
						break;
					case ViewState.Countinue:
						user = AppModel.Auth.GetDeviceUser(clusterInfo.Id);
						// Continue lists only clusters that have a device user. NewGame adds every
						// cluster with whatever GetGuest returns.
						if (user == null)
							continue;
						break;
				}
				servers.Add(new ServerSelectionItemContext.Params
				{
					ServerInfo = clusterInfo,
					DeviceUser = user
				});
			}
			SetSegmentsInfo(servers);
		}

		private void SetSegmentsInfo(IEnumerable<ServerSelectionItemContext.Params> servers)
		{
			IsClustersInfoLoading.Set(false);
			// Each new row is wired to OnItemChangeSelection, so selecting it updates the whole
			// list.
			Servers.GetSetter(servers).Set(() =>
			{
				var context = new ServerSelectionItemContext();
				context.OnSelection += OnItemChangeSelection;
				return context;
			});
		}

		private void OnCommandError(string tag, FaultDto faultDto)
		{
			var errorData = new GlobalEventAuthCmdError
			{
				Tag = tag,
				FaultDto = faultDto,
				Message = AppModel.Errors.GetMessage(faultDto, Model.Common.Errors.ErrorSource.Auth),
				NativePopup = AppModel.Errors.NeedNativePopup(faultDto, Model.Common.Errors.ErrorSource.Auth),
				Buttons = Assets.ViewModel.Popups.DialogResult.Ok,
				ResultProcessingAction = r => OnCancel()
			};
			StaticEvent.DispatchEnqueue(errorData);
		}
	}
}
