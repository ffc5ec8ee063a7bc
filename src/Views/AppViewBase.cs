/*
 * Base singleton behaviour that keeps one persistent application object alive across scenes and
 * pumps main-thread work each frame. Awake claims the singleton and configures logging, threading,
 * frame rate, cache path and localisation, with OnPreAwake and OnAwake hooks for subclasses placed
 * before and after that setup. Start calls OnStart. Update dispatches queued events and refreshes,
 * and logs warnings while those steps keep failing.
 */
using System.Globalization;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Logging;
using Assets.Model.Gameplay;
using Assets.Model.Network.HttpServer.Caching;
using Assets.ViewModel;
using UnityEngine;
using Assets.Dependencies.Logging;
using Assets.Model.Gameplay.Users;
using Assets.Views.Base.Common.Misc;
using Application = UnityEngine.Application;
using ThreadPriority = UnityEngine.ThreadPriority;
using Time = UnityEngine.Time;

namespace Assets.Views
{
    public class AppViewBase : SingletonBehavior<AppViewBase>
    {
        protected static readonly ILog Log = LogManager.GetLogger("AppView");

        public bool EnableLocalization = true;

        /// <summary>
        /// View settings read by the form and tutorial animations.
        /// </summary>
        public readonly ViewSettings Settings = new ViewSettings();

        public class ViewSettings
        {
            public bool EnableFormAnimation
            {
                get { return AppModel.Settings.AnimationEnabled == SettingState.Enabled; }
            }
        }

        private bool _selfDestroying;

        private float _waitingUserContextTime;
        private int _waitingWarnedTimes;
        private const float WarningPeriod = 0.1f;

        protected virtual void OnAwake() { }

        protected virtual void OnPreAwake() { }

        protected virtual void OnStart() { }

        protected void Awake()
        {
            // A second instance destroys itself; Destroy takes effect later in the frame, so
            // _selfDestroying keeps its Start and Update from doing any work.
            if (Instance != null)
            {
                _selfDestroying = true;
                Destroy(gameObject);
                return;
            }
            Instance = this;
            DontDestroyOnLoad(gameObject);

            LogManager.Enable();
            OnPreAwake();
            Log.Info("Awake");
            AppModel.MainThread.InitOnMainThread();
            Application.backgroundLoadingPriority = ThreadPriority.Low;
            Application.targetFrameRate = 60;
            Log.Info("Frame Rate: " + (Application.targetFrameRate == 0 ? "unlimited" : Application.targetFrameRate.ToString(CultureInfo.InvariantCulture)));
            HttpCache.TempFolderPath = Application.temporaryCachePath;
            if (EnableLocalization && Localizer.Instance == null)
            {
                AppViewModel.InitLocalizer(null);
            }
            OnAwake();
        }

        protected void Start()
        {
            if (_selfDestroying)
            {
                return;
            }
            Log.Info("Start");
            OnStart();
        }

        protected void Update()
        {
           if (_selfDestroying) {
                return;
            }

            // Because of the &&, the refresh queue is tried only when event dispatch succeeded;
            // either failure counts as waiting.
            bool success = AppModel.MainThread.TryDispatchEventQueuesOnMainThread() && AppViewModel.RefreshQueue.TryRefresh();
            UpdateSyncView(success);



        }

        private void UpdateSyncView(bool success)
        {
            if (success) {
                // Any successful frame resets both the timer and the warning count.
                _waitingUserContextTime = 0;
                _waitingWarnedTimes = 0;
            } else {
                _waitingUserContextTime += Time.deltaTime;
                // Warnings start after 0.3 s of continuous waiting and repeat at most once per 0.1
                // s. Example: at 0.55 s, times is 2, so a warning is logged if fewer periods were
                // warned before.
                if (_waitingUserContextTime >= 0.3f) {
                    var times = (int)((_waitingUserContextTime - 0.3f) / WarningPeriod);
                    if (times > _waitingWarnedTimes) {
                        _waitingWarnedTimes = times;
                        Log.WarnFormat("UI waits for UserContext too long, time = {0}", _waitingUserContextTime);
                    }
                }
            }
        }
    }
}
