using System.Collections.Generic;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Map;
using Assets.ViewModel.Controls.MainScene;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Forms.Chat;
using Assets.ViewModel.Popups;
using Assets.Model.Base.Gameplay.Map;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Common.Navigation
{
	/// <summary>
	/// Entry points for the main scene: waiting overlay, world map and sector views.
	/// </summary>
	public class MainSceneManager
	{
		public MainSceneContext Context = new MainSceneContext();
		public ChatTab CurrentChatTab;

		private System.Action _onContextLoaded;

		/// <summary>
		/// True once the main scene's view has handed over its context.
		/// </summary>
		public bool IsInitialized { get; private set; }

		public void SetMainSceneContext(MainSceneContext context)
		{
			Context = context;
			IsInitialized = true;
			var callback = _onContextLoaded;
			_onContextLoaded = null;
			if (callback != null)
				callback();
		}

		/// <summary>
		/// The context once the main scene has set it, else null; onLoaded then runs when it is set.
		/// </summary>
		public MainSceneContext TryGetContext(System.Action onLoaded = null)
		{
			if (IsInitialized)
				return Context;
			if (onLoaded != null)
				_onContextLoaded += onLoaded;
			return null;
		}

		public void ShowWaitingView()
		{
			Context.WaitingViewActive.Set(true);
		}

		public void HideWaitingView()
		{
			Context.WaitingViewActive.Set(false);
		}

		public void OpenSector()
		{
			Context.OpenSector();
		}

		public void OpenMap()
		{
			MapPos currentMapPos = null;
			// Without an active model the map opens with a null position.
			if (AppModel.IsActive)
				currentMapPos = AppModel.UserNotes[AppModel.UserId].MapPos;

			OpenMap (currentMapPos, GlobalMapContext.GlobalMapStates.Normal);
		}

		/// <summary>
		/// Opens the map on the user's position to build or move the alliance city.
		/// </summary>
		public void OpenMap(GlobalMapContext.AllianceCityStates allianceCityState)
		{
			Context.GlobalMap.AllianceCityState.Set(allianceCityState);
			OpenMap();
		}

		/// <summary>
		/// Leaves the alliance-city placing mode of the map.
		/// </summary>
		public void HideAllianceCityPlaces()
		{
			Context.GlobalMap.AllianceCityState.Set(null);
		}

		public void OpenMap (MapPos pos, GlobalMapContext.GlobalMapStates mapMode = GlobalMapContext.GlobalMapStates.Normal)
		{
			bool isTownHallExist;
			// A user without a map position has no town hall yet, so the map is refused with a
			// message instead.
			using (var uContext = AppModel.ReadUserOrUseCurrent())
				isTownHallExist = uContext.MapPos != null;

			if (!isTownHallExist)
			{
				AppViewModel.Dialogs.OpenMessageBox(
					Model.Common.Localization.Localizer.Instance.Localize("controls-messageBox-youCantGoToMapNow"),
					DialogResult.Ok);
				return;
			}

			OpenMap(new MapPosStruct(pos), mapMode);
		}
		
		public void OpenMap(MapPosStruct pos, GlobalMapContext.GlobalMapStates mapMode = GlobalMapContext.GlobalMapStates.Normal)
		{
			// Requests the user's own locations before switching to the map; skipped when the
			// model is inactive.
			CallLocationCmd();
			Context.GlobalMap.GlobalMapMode.Set(mapMode);
			Context.GlobalMap.SetPosition(pos);
			Context.OpenMap();
		}

		private void CallLocationCmd()
		{
			if (!AppModel.IsActive) return;

			List<long> ids;
			using (var uContext = AppModel.ReadUser())
				ids = uContext.Units.FindOccupatedLocationIds();

			new GetOwnLocationsCmd(ids).Execute();
		}

		/// <summary>
		/// The report whose battle the battle scene plays.
		/// </summary>
		public long BattleMessageId { get; private set; }

		private System.Action _onBattleClosed;

		/// <summary>
		/// Plays the battle of a report in the battle scene; onClosed runs when the replay goes back
		/// to the main scene (CloseBattle).
		/// </summary>
		public void OpenBattle(long messageId, System.Action onClosed)
		{
			BattleMessageId = messageId;
			_onBattleClosed = onClosed;
			AppViewModel.SwitchToScene(SceneId.BattleGround);
		}

		/// <summary>
		/// Leaves the battle scene for the main scene. The opener's onClosed runs first: what it
		/// queues (AutoFirstOpenContext) opens once the main scene has loaded.
		/// </summary>
		public void CloseBattle()
		{
			var onClosed = _onBattleClosed;
			_onBattleClosed = null;
			if (onClosed != null)
				onClosed();
			AppViewModel.SwitchToScene(SceneId.Main);
		}

		/// <summary>
		/// The wizard manager is reset before its context is discarded.
		/// </summary>
		public void Reset()
		{
			Context.Wizard.ResetWizardManager();
			Context = new MainSceneContext();
			IsInitialized = false;
		}
	}
}
