/*
 * Top-level Unity component that boots and drives the application. On Start it initialises
 * platform services, the model and the view model, registers push-notification and URL handlers,
 * and sets IsInited. It turns Unity lifecycle messages into view-model calls: pause suspends,
 * resume either resumes or restarts after a long pause, and quit stops. Scene changes go through
 * SwitchToScene, which stores one pending callback that OnLevelWasLoaded consumes. The bundle
 * manager is created only after the loading-progress event reports authentication, and it is
 * disposed when the Loading scene is entered or the application quits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Assets.Dependencies.Advertising.Crittercism;
using Assets.Dependencies.Helpers;
using Assets.Dependencies.Notifications;
using Assets.Dependencies.Storages;
using Assets.Model;
using Assets.Model.Common;
using Assets.Model.Common.Events;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Login;
using Assets.Model.Gameplay.Users;
using Assets.Model.Network.HttpServer.Caching;
using Assets.ViewModel;
using Assets.ViewModel.Common;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Views.Common;
using Assets.Views.Common.Bundles;
using Assets.Views.Common.Utils;
using Assets.Views.Controls.Wizard;
using UnityEngine;
using Assets.ViewModel.Base;
using Debug = UnityEngine.Debug;
using System.Linq;

namespace Assets.Views
{
    public class AppView : AppViewBase, IAppView
    {
        /// <summary>
        /// The same name is given to the game object in OnAwake and to UrlProcessing.Init.
        /// </summary>
        public const string ObjectName = "_AppView";

        public AppConfig AppConfig;

        /// <summary>
        /// True once the view model has been started; modules that load early wait for it.
        /// </summary>
        public static readonly BoolProperty IsInited = new BoolProperty();

        /// <summary>
        /// Threshold compared against SystemInfo.systemMemorySize; a value of zero or less turns
        /// the check off.
        /// </summary>
        public int AnimationEnableRamLimit;

        /// <summary>
        /// Editing either flag runs UpdateAppSettings, named in the attribute, which pushes the
        /// value into static settings.
        /// </summary>
        [ObservableProperty(EditedCallbackName = "UpdateAppSettings")]
        public bool UserValidation = true;

        [ObservableProperty(EditedCallbackName = "UpdateAppSettings")]
        public bool DisableLoadBundles;

        private readonly ScreenManager _screen = new ScreenManager();

        /// <summary>
        /// Null until the first authenticated loading event, and replaced on each later one.
        /// </summary>
        private BundleManager _bundles;

        public static readonly Assets.Views.Base.Common.Misc.YoutubeVideoPlayer Video = new Assets.Views.Base.Common.Misc.YoutubeVideoPlayer();

        /// <summary>
        /// Null while no instance exists or before the bundle manager has been created.
        /// </summary>
        public static BundleManager Bundles {get { return Instance == null ? null : ((AppView)Instance)._bundles; }}

        /// <summary>
        /// Pending callback for the scene switch in progress; OnLevelWasLoaded takes it and clears
        /// it.
        /// </summary>
        private Action _onSceneLoaded;

        /// <summary>
        /// UTC time of the last pause; cleared on resume.
        /// </summary>
        private DateTime? _suspendedAt;
        private static readonly TimeSpan MaxNoRestartPause = TimeSpan.FromMinutes(10);
        /// <summary>
        /// Once true, pause and quit reach the view model and Restart skips the startup path.
        /// </summary>
        private bool _started;

        public bool ForceAnimationDisable
        {
            // Example: a limit of 1024 with a system memory size of 768 gives true; with a limit
            // of 0 the result is always false.
            get { return AnimationEnableRamLimit > 0 && SystemInfo.systemMemorySize < AnimationEnableRamLimit; }
        }

        protected override void OnPreAwake()
        {
            // Called from AppViewBase.Awake before the main thread is initialised, so it is the
            // earliest subclass hook in the start sequence.
            AppModel.Advertising.ReportAppStart();
        }

        protected override void OnAwake()
        {
            gameObject.name = ObjectName;

            Crittercism.Init(DeviceManager.GetModelFullName());
        }

        protected override void OnStart()
        {
            _started = true;
            CloudStorage.Init();
            UrlProcessing.Init(ObjectName, OnUrlRecived);
            LocalNotifications.Init();
            AppModel.Init();

            AppViewModel.Init(this, AppConfig);
            // The animation block is fixed once at start from the memory check.
            AppModel.Settings.AnimationBlocked = ForceAnimationDisable;
            UpdateAppSettings();

            // Stores every received token, and registers it with the auth server only when already
            // authenticated.
            PushNotifications.AddRegisteredCallback(deviceToken =>
            {
                Log.InfoFormat("Push notification token received: {0}", deviceToken);
                AppModel.Settings.Device.PushNotificationsToken = deviceToken;
                if (AppModel.Settings.AuthServer.Credentials.IsAuthenticated)
                {
                    new SetDeviceTokenAuthCmd(deviceToken).Execute();
                }
            });
            PushNotifications.AddRegisteredCallback(AppViewModel.Support.TokenProcessing);

            PushNotifications.AddMessageReceiveCallback(AppViewModel.Support.NotificationProcessing);
            PushNotifications.RegisterNotificationToken();

            // View managers need an authenticated session, so they are built on the Authenticated
            // progress event, delivered on the main thread as InitBundleManager checks.
            StaticEvent.SubscribeAsyncOnMainThread<GlobalEventGameLoadingProgress>("InitBundleManager", e =>
            {
                if (e == GlobalEventGameLoadingProgress.Authenticated)
                {
                    InitViewManagers();
                }
            });

            AuthenticateUtils.InitCredentials();

            // IsInited is raised only after the view model has started.
            AppViewModel.Start();
            IsInited.Set(true);
        }

        public void Restart()
        {
            // Before startup this runs the Unity Start path; once started, only the view model is
            // restarted so initialisation and subscriptions are not repeated.
            if (_started)
            {
                AppViewModel.Restart();
                return;
            }
            Start();
        }

        protected void OnLevelWasLoaded(int levelIndex)
        {
            Log.Info("OnLevelWasLoaded");
            _screen.OnLevelWasLoaded();
            // The callback is cleared before it runs, so a callback that requests another switch
            // can register its own without triggering the error in SwitchToSceneImpl.
            var callback = _onSceneLoaded;
            _onSceneLoaded = null;
            if (callback != null)
                callback();
        }

        protected void OnApplicationPause(bool pauseStatus)
        {
            Log.Info("OnApplicationPause: " + pauseStatus);
            if (!_started)
            {
                Log.Warn("OnApplicationPause: AppView has not started yet... ignoring AppViewModel updating");
                return;
            }
            // Example: a pause of 12 minutes exceeds MaxNoRestartPause, so the view model
            // restarts; after 5 minutes it only resumes.
            if (pauseStatus)
            {
                AppViewModel.Suspend();
                _suspendedAt = DateTime.UtcNow;
            }
            else
            {
                // A resume without a recorded pause time goes straight to Resume.
                if (_suspendedAt != null)
                {
                    var suspended = DateTime.UtcNow - _suspendedAt;
                    _suspendedAt = null;
                    Log.InfoFormat("Suspended for {0} (max without restart {1})", suspended, MaxNoRestartPause);
                    if (suspended != null && suspended.Value > MaxNoRestartPause)
                    {
                        AppViewModel.Restart();
                        return;
                    }
                }
                AppViewModel.Resume();
            }
        }

        protected void OnApplicationQuit()
        {
            Log.Info("OnApplicationQuit");

            // Bundles are disposed before the started check, so they are released even if startup
            // never finished.
            if (_bundles != null)
                _bundles.Dispose();

            if (!_started)
            {
                Log.Warn("OnApplicationQuit: AppView has not started yet... ignoring AppViewModel updating");
                return;
            }
            AppViewModel.Stop();
        }

        public void MemoryWarningRecieved(string message)
        {
            Log.Info("MemoryWarningRecieved: " + message);
            AppViewModel.HandleMemoryWarning();
        }

        #region URL PROCESSING

        public void OnUrlRecived(string fullUrl)
        {
            Log.Info("OnUrlRecived: " + fullUrl);
            // Query key e carries an email, applied only when credentials exist and the value
            // matches the email regex; key r with any non-empty value restarts the view model
            // after the email is applied.
            var qs = UrlProcessing.ParseQueryString(fullUrl);
            var email = qs.Get("e");
            if (!String.IsNullOrEmpty(email))
            {
                var creds = AppModel.Settings.AuthServer.Credentials;
                if (creds != null)
                {
                    if (AuthenticateCmd.EmailRegex.IsMatch(email))
                    {
                        creds.Email = email;
                    }
                }
            }
            var restart = qs.Get("r");
            if (!String.IsNullOrEmpty(restart))
            {
                AppViewModel.Restart();
            }
        }

        #endregion


        public bool IsHdModeSupported
        {
            get { return _screen.IsHdModeSupported; }
        }

        public bool IsHdModeSwitchable
        {
            get { return _screen.IsHdModeSwitchable; }
        }

        public bool IsHdModeEnabled
        {
            get { return _screen.IsHdModeEnabled; }
        }

        #region SCENES SWITCHING

        public void SwitchToScene(int delaySeconds, SceneId sceneId, Action onLoaded)
        {
            // Entering the Loading scene releases the current bundles.
            if (sceneId == SceneId.Loading && _bundles != null)
            {
                _bundles.Dispose();
            }
            // Zero delay switches at once; any other value first waits that many seconds in a
            // coroutine.
            if (delaySeconds == 0)
            {
                SwitchToSceneImpl(sceneId, onLoaded);
            }
            else
            {
                StartCoroutine(SwitchToSceneWithDelayImpl(delaySeconds, sceneId, onLoaded));
            }
        }

        private IEnumerator SwitchToSceneWithDelayImpl(int delaySeconds, SceneId sceneId, Action onLoaded)
        {
            yield return new WaitForSeconds(delaySeconds);
            SwitchToSceneImpl(sceneId, onLoaded);
        }

        private void SwitchToSceneImpl(SceneId sceneId, Action onLoaded)
        {
            Log.Info("Switching to scene: " + sceneId);
            // An overlapping switch is only logged; the earlier callback is overwritten and never
            // called.
            if (_onSceneLoaded != null)
            {
                Log.Error("Previous scene switching callback has not been called but new switching is requested");
            }
            _onSceneLoaded = onLoaded;
            // Scene ids map to fixed build indices, and only Main loads asynchronously; an
            // unlisted id throws after its callback has already been stored.
            switch (sceneId)
            {
                case SceneId.None:
                    Application.LoadLevel(0);
                    break;
                case SceneId.Loading:
                    Application.LoadLevel(1);
                    break;
                case SceneId.IntroLoading:
                    Application.LoadLevel(3);
                    break;
                case SceneId.Main:
                    Application.LoadLevelAsync(2);
                    break;
                case SceneId.BattleGround:
                    Application.LoadLevel(4);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        #endregion


        #region INIT VIEW MANAGERS

        private void InitViewManagers()
        {
            WizardSoundLoader.InitSoundLoader();
            InitBundleManager();
        }

        private void InitBundleManager()
        {
            // Confirms it is on the main thread before announcing BundlesLoading and replacing any
            // previous manager.
            AppModel.MainThread.CheckCurrent();
            StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.BundlesLoading);
            if (_bundles != null)
            {
                _bundles.Dispose();
            }
            // Disabled bundle groups are passed as their integer ids.
            _bundles = new BundleManager(Instance, AppModel.Settings.Bundles.Manifest, null, GetDisableBundleGroups().Select(g => (int)g));
        }

        public void UpdateBundleManagerSettings(CultureInfo culture)
        {
            // Requires the bundle manager, which exists only after authentication has been
            // reported.
            _bundles.UpdateSettings(culture);
        }

        private static IEnumerable<UnityBundleGroupId> GetDisableBundleGroups()
        {
            // Yields the Animation group only when animations are disabled in settings; otherwise
            // the sequence is empty.
            if (AppModel.Settings.AnimationEnabled == SettingState.Disabled)
            {
                yield return UnityBundleGroupId.Animation;
            }
        }

        private void UpdateAppSettings()
        {
            // Runs at start and whenever an observable flag is edited; UserValidation is inverted
            // into DisableUserValidation.
            UserReadContext.DisableUserValidation = !UserValidation;
            BundleManager.DisableBundlesLoad = DisableLoadBundles;
        }

        /// <summary>
        /// Editor context-menu entry that restarts only the view model, the same call the r URL key
        /// makes.
        /// </summary>
        [ContextMenu("Restart Game")]
        public void RestartViewModel()
        {
            AppViewModel.Restart();
        }
        #endregion
    }
}
