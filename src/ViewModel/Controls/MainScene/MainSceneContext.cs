/*
 * Backs the main scene and holds its child contexts: map, sector, notifications, chat, VIP,
 * wizard, news and the level-up manager. OpenMap and OpenSector switch between the map and the
 * sector, record the choice in SectorActive and log the screen. Refresh copies the alliance id and
 * the sound and music settings into bindable properties. While the scene is enabled, it listens to
 * form events and logs each opened form as a screen. When a chain of forms closes, it logs the map
 * or sector screen again.
 */
using Assets.ViewModel.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Controls.MainScene.Sector;
using Assets.ViewModel.Controls.NotificationPopup;
using System.Collections.Generic;
using Assets.ViewModel.Controls.Wizard;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using Assets.ViewModel.Forms.News;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Base.Controls.ActionPanel;

namespace Assets.ViewModel.Controls.MainScene
{
	public class MainSceneContext : RefreshableContext
	{
		/// <summary>
		/// These names serve both as analytics screen names and as the child names passed to
		/// ContextChildren as ignored.
		/// </summary>
		private const string GlobalMapFormName = "GlobalMap";
		private const string SectorFormName = "Sector";

		public readonly BoolProperty SectorActive = new BoolProperty(true);
		public readonly BoolProperty WaitingViewActive = new BoolProperty(false);

		public readonly BoolProperty IsSoundEnabled = new BoolProperty();
		public readonly BoolProperty IsMusicEnabled = new BoolProperty();

		public readonly LevelUpManagerContext LevelUpManager = new LevelUpManagerContext();

		public readonly WizardManager Wizard = new WizardManager();
		public readonly NewsManager NewsManager = new NewsManager();
		public readonly AutoReportOpeningContext AutoBattleReportOpening = new AutoReportOpeningContext();

		public readonly GlobalMapContext GlobalMap = new GlobalMapContext();
		public readonly SectorContext Sector;
		public readonly NotificationsContext Notifications = new NotificationsContext();
		public readonly MainSceneVipContext Vip;
		public readonly ActionPanelContext ActionPanel;
		public readonly AutoFirstOpenContext AutoFirstOpening;
		public readonly MainSceneChatContext Chat = new MainSceneChatContext();
		public readonly Property<long?> UserAllianceId = new Property<long?>();

		private readonly ContextChildren _children;

		/// <summary>
		/// Passes no sector and no action panel, so Sector, ActionPanel and AutoFirstOpening stay
		/// null for this instance.
		/// </summary>
		public MainSceneContext() : this(null, new MainSceneVipContext(), null)
		{
		}

		/// <summary>
		/// The game supplies its own sector; a null action panel leaves the scene without one.
		/// </summary>
		public MainSceneContext(SectorContext sector, MainSceneVipContext vip, ActionPanelContext actionPanel)
		{
			Sector = sector;
			// The auto-open queue reads the user's data when made: only the scene's own context
			// (made by the main scene's view once the user is loaded) has one, not the manager's
			// placeholder made at start.
			if (sector != null)
				AutoFirstOpening = new AutoFirstOpenContext();
			Vip = vip;
			ActionPanel = actionPanel;
			_children = new ContextChildren(this, EnumerateIgnoredChildrenNames());
		}

		public void OpenMap()
		{
			// Map and sector are switched together, so after either call exactly one of them is
			// enabled; SectorActive records which, and CheckChainChanges reads it.
			GlobalMap.Enable();
			Sector.Disable();
			SectorActive.Set(false);
			Model.AppModel.Analytics.LogScreen(GlobalMapFormName);
		}

		public void OpenSector()
		{
			GlobalMap.Disable();
			Sector.Enable();
			SectorActive.Set(true);
			Model.AppModel.Analytics.LogScreen(SectorFormName);
		}

		protected override void Initialize(UserReadContext user)
		{
			// Pending lost payments are handled when the context initializes.
			Model.AppModel.Payments.ProcessLost();
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.GameSettings.OnChanged);
			Subscriber.Enable(user.Alliance.OnChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			// Copies the alliance id and sound/music flags from the user data into bindable
			// properties.
			UserAllianceId.Set(user.Alliance.UserAllianceId);
			IsSoundEnabled.Set(user.GameSettings.SoundsEnabled);
			IsMusicEnabled.Set(user.GameSettings.MusicEnabled);
		}

		protected override void EnableChildren()
		{
			_children.Enable();
		}

		protected override void DisableChildren()
		{
			_children.Disable();
		}

		protected override void OnEnabled()
		{
			// Handlers are added here and removed in OnDisabled with the same method groups, so
			// they do not stack across enable cycles.
			AppViewModel.Forms.OnFormStateChanged += CheckOpenedForm;
			AppViewModel.Forms.FormsChainOpened.OnChange += CheckChainChanges;
		}

		protected override void OnDisabled()
		{
			AppViewModel.Forms.OnFormStateChanged -= CheckOpenedForm;
			AppViewModel.Forms.FormsChainOpened.OnChange -= CheckChainChanges;
		}
	
		private IEnumerable<string> EnumerateIgnoredChildrenNames()
		{
			yield return GlobalMapFormName;
			yield return SectorFormName;
		}

		private void CheckChainChanges()
		{
			// Runs on any change of the chain flag; only the change to closed logs, naming the map
			// or sector screen the user returns to.
			if (!AppViewModel.Forms.FormsChainOpened.Value)
				Model.AppModel.Analytics.LogScreen(SectorActive ? SectorFormName : GlobalMapFormName);
		}

		private void CheckOpenedForm(IFormState formState)
		{
			// Null states and states that are not open are ignored, so closing a form logs
			// nothing.
			if(formState != null && formState.IsOpened)
				FormsAnalytics.LogScreen(Model.AppModel.Analytics, formState.Type, formState.GetRootContextState());
		}
	}
}
