using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Assets.Model;
using Assets.Model.Common;
using Assets.Model.Common.Events;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Logging;
using Assets.Model.Gameplay.Login;
using Assets.ViewModel.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Localization;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Controls.Wizard;
using Assets.Views;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Login;
using Assets.Dependencies.Logging;

namespace Assets.ViewModel
{
	/// <summary>
	/// Root of the view model: the navigation managers of every layer, the refresh queue, the
	/// services the screens call, and the app's start, scene switching and restart.
	/// </summary>
	public static class AppViewModel
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private static bool _initialized;

		public static event Action OnSceneLoaded;
		public static event Action OnSceneUnloading;
		public static event Action OnMemoryWarning;

		public static IAppView AppView { get; private set; }
		public static SceneId CurrentScene { get; private set; }

		public static readonly RefreshableContextQueue RefreshQueue = new RefreshableContextQueue();

		public static LayerManager Layers { get; private set; }
		public static FormManager Forms { get; private set; }
		public static PopupManager Popups { get; private set; }
		public static PopupManager Alerts { get; private set; }
		public static PopupManager ErrorAlerts { get; private set; }
		public static DialogManager Dialogs { get; private set; }
		public static MainSceneManager MainScene { get; private set; }
		public static WaitingViewManager WaitingView { get; private set; }
		// Made at load: the logger leaves breadcrumbs here from AppView.Awake, before Init.
		public static SupportManager Support { get; private set; } = new SupportManager();
		public static ConfigManager Config { get; private set; }
		public static KayakoSupport KayakoSupport { get; private set; }
		public static LoginManager Login { get; private set; }
		public static FacebookHelper Facebook { get; private set; }
		public static ViberHelper Viber { get; private set; }
		public static DeepLinkManager DeepLink { get; private set; }

		public static WizardManager Wizard
		{
			get { return MainScene.Context.Wizard; }
		}

		public static bool IsHdModeEnabled
		{
			get { return AppView != null && AppView.IsHdModeEnabled; }
		}

		public static bool IsHdModeSwitchable
		{
			get { return AppView != null && AppView.IsHdModeSwitchable; }
		}

		/// <summary>
		/// Called by the app view on each start: the managers are made once, the settings are taken
		/// from the scene's config every time.
		/// </summary>
		public static void Init(IAppView appView, AppConfig config)
		{
			AppView = appView;
			if (!_initialized)
			{
				_initialized = true;
				Layers = new LayerManager();
				Forms = new FormManager();
				Popups = new PopupManager(LayerId.Popups);
				Alerts = new PopupManager(LayerId.Alerts);
				ErrorAlerts = new PopupManager(LayerId.ErrorAlerts);
				Dialogs = new DialogManager();
				// The main scene's auto-open queue reads DeepLink when it is made.
				DeepLink = new DeepLinkManager();
				MainScene = new MainSceneManager();
				WaitingView = new WaitingViewManager();
				Config = new ConfigManager();
				KayakoSupport = new KayakoSupport();
				Login = new LoginManager();
				Facebook = new FacebookHelper();
				Viber = new ViberHelper();
				ErrorPopupManager.Init();
			}
			Config.Apply(config);
		}

		public static void InitLocalizer(Dictionary<string, string> initialKeysValues = null)
		{
			var localizer = new NguiLocalizerWrapper();
			if (initialKeysValues == null)
				localizer.Init();
			else
				localizer.Init("en", initialKeysValues);
			localizer.CurrentCulture = AppModel.Settings.GetDeviceLocale();
			Localizer.Init(localizer);
		}

		public static CultureInfo GetCurrentCulture()
		{
			return Localizer.Instance == null ? CultureInfo.InvariantCulture : Localizer.Instance.CurrentCulture;
		}

		/// <summary>
		/// A login that needs the user's choice (after a logout or a partial authentication) goes
		/// through the intro scene; any other goes to the loading scene and logs in.
		/// </summary>
		public static void Start()
		{
			Log.Info("Start");
			if (AuthenticateUtils.Option == AuthenticateUtils.AuthOption.InteractionRequired)
			{
				AuthenticateUtils.Option = AuthenticateUtils.AuthOption.Default;
				SwitchToScene(SceneId.IntroLoading);
				return;
			}
			SwitchToScene(SceneId.Loading, ExecuteLoginCmd);
		}

		public static void Stop()
		{
			Log.Info("Stop");
			AppModel.Stop();
			WaitingView.Reset();
			MainScene.Reset();
		}

		public static void Restart()
		{
			Log.Info("Restart");
			Stop();
			Start();
		}

		/// <summary>
		/// Restarts with the login the user chose (a new game, another account).
		/// </summary>
		public static void RestartAndContinue(LoginParams loginParams)
		{
			Login.RequestRestart(loginParams);
		}

		/// <summary>
		/// Going to the background: the reminders a signed-in user gets while away are scheduled.
		/// </summary>
		public static void Suspend()
		{
			if (AppModel.IsActive)
				using (var user = AppModel.ReadUser())
					AppModel.LocalNotifications.ScheduleNotifications(user);
			AppModel.Suspend();
		}

		public static void Resume()
		{
			AppModel.Resume();
		}

		public static void HandleMemoryWarning()
		{
			if (OnMemoryWarning != null)
				OnMemoryWarning();
		}

		/// <summary>
		/// Logs in and, once the model has started, loads the main scene.
		/// </summary>
		public static void ExecuteLoginCmd()
		{
			new LoginCmd()
				.IfOk(cmd =>
				{
					StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.MainSceneLoading);
					SwitchToScene(SceneId.Main);
				})
				.Execute();
		}

		/// <summary>
		/// Layers, forms and popups drop what belongs to the old scene before it goes; opens made
		/// meanwhile wait for OnSceneLoaded.
		/// </summary>
		public static void SwitchToScene(SceneId sceneId, Action onLoaded = null)
		{
			if (OnSceneUnloading != null)
				OnSceneUnloading();
			AppView.SwitchToScene(0, sceneId, () =>
			{
				CurrentScene = sceneId;
				if (OnSceneLoaded != null)
					OnSceneLoaded();
				if (onLoaded != null)
					onLoaded();
			});
		}

		public static void CloseAllPopups()
		{
			Popups.CloseAllPopups();
			Alerts.CloseAllPopups();
		}

		/// <summary>
		/// The back key cancels the topmost opened popup; false when no popup is open.
		/// </summary>
		public static bool CloseOpenedPopupOnBackClick()
		{
			foreach (var popups in new[] { ErrorAlerts, Alerts, Popups })
			{
				var type = popups.OpenedPopupType;
				if (type == null) continue;
				popups.TryCancel(type.Value);
				return true;
			}
			return false;
		}

		public static void CallOnNextFrame(Action action, string tag = null)
		{
			AppModel.MainThread.EventQueue.Enqueue(tag, action);
		}

		public static void CallOnNextFrame<TArg0>(Action<TArg0> action, TArg0 arg0, string tag = null)
		{
			AppModel.MainThread.EventQueue.Enqueue(tag, action, arg0);
		}

		public static void CallOnNextFrame<TArg0, TArg1>(Action<TArg0, TArg1> action, TArg0 arg0, TArg1 arg1, string tag = null)
		{
			AppModel.MainThread.EventQueue.Enqueue(tag, action, arg0, arg1);
		}
	}
}
