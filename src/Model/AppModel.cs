/*
 * Static entry point to the client model. It eagerly creates one instance of each manager (errors,
 * settings, social, payments, notes, map, chat, ratings, auth and others) and owns the current
 * user and its worker thread. The user lifecycle runs in a fixed order on the main thread:
 * InitUser stores the user, Start creates the UserThread, Suspend and Resume toggle it, and Stop
 * disposes it. Stop also drops the user, bumps the session counter and clears the per-user
 * managers, so InitUser can run again. Read and edit contexts all wrap the same stored user.
 */
using Assets.Model.Base.Gameplay.Triggers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Assets.Model.Common;
using Assets.Model.Common.Advertising;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Debugging;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Events;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Common.Notifications;
using Assets.Model.Common.SocialInteraction;
using Assets.Model.Common.Settings;
using Assets.Model.Common.Threads;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Chat;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Payments;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Ratings;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Network.GameServer.Managers;
using Assets.Model.Network.GameServer.Utils;
using Assets.ViewModel;
using MapManager = Assets.Model.Base.Gameplay.Map.MapManager;

namespace Assets.Model
{
    public static class AppModel
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public static readonly MainThreadManager MainThread = new MainThreadManager();

        public static readonly ErrorManager Errors = new ErrorManager();
        public static readonly SettingsManager Settings = new SettingsManager();
        public static readonly DebugManager Debug = new DebugManager();
        public static readonly SocialManager Social = new SocialManager();
        public static readonly AdvertisingManager Advertising = new AdvertisingManager();
        public static readonly AnalyticsManager Analytics = new AnalyticsManager();

        public static readonly ServerTimeManager ServerTime = new ServerTimeManager();
        public static readonly RequestResponseManager ServerRequestResponse = new RequestResponseManager();
        public static readonly AllianceRequestResponseManager ServerAllianceRequestResponse = new AllianceRequestResponseManager();

        public static readonly LocalNotificationsManager LocalNotifications = new LocalNotificationsManager();

        public static readonly PaymentsManager Payments = new PaymentsManager();

        public static readonly UserNoteManager UserNotes = new UserNoteManager();
        public static readonly LocationNoteManager LocationNotes = new LocationNoteManager();
        public static readonly AllianceNoteManager AllianceNotes = new AllianceNoteManager();

        public static readonly MapManager Map = new MapManager();
        public static readonly ChatManager Chat = new ChatManager();

        public static readonly RatingManager Ratings = new RatingManager();
        public static readonly AllianceMemberRankManager AllianceMemberRank = new AllianceMemberRankManager();
        public static readonly TriggerManager Triggers = new TriggerManager();

        public static readonly Base.Gameplay.Login.AuthManager Auth = new Base.Gameplay.Login.AuthManager();
        public static readonly Base.Common.AbTests.AbTestManager AbTest = new Base.Common.AbTests.AbTestManager();

        private static UserWrapper _userWrapper;
        private static UserThread _userThread;

        private static int _currentUserSession;

        /// <summary>
        /// Static field initializers, including every manager above, run before this body. So
        /// AotFixes.Init executes after they are constructed and before AppModel is first used.
        /// </summary>
        static AppModel()
        {
            AotFixes.Init();
        }

        /// <summary>
        /// False before InitUser, after Stop, or when the wrapper holds no user. AnalyticsManager
        /// checks it before sending a tracking command.
        /// </summary>
        public static bool IsActive
        {
            get { return _userWrapper != null && _userWrapper.User != null; }
        }

        /// <summary>
        /// Set by InitUser and not reset by Stop, so it keeps the last user's id after the session
        /// ends.
        /// </summary>
        public static long UserId { get; private set; }

        /// <summary>
        /// Incremented once per Stop. A value saved earlier and compared with this one shows
        /// whether a Stop happened in between.
        /// </summary>
        public static int CurrentUserSession
        {
            get { return _currentUserSession; }
        }

        /// <summary>
        /// Reads and writes the user thread directly, so it is only usable between Start and Stop;
        /// at other times _userThread is null.
        /// </summary>
        public static bool BackgroundGameCmdAllowed
        {
            get { return _userThread.BackgroundGameCmdAllowed; }
            set { _userThread.BackgroundGameCmdAllowed = value; }
        }

        public static void Init()
        {
            Social.Init();
        }

        /// <summary>
        /// The culture the game shows its texts in.
        /// </summary>
        public static System.Globalization.CultureInfo GetCurrentCulture()
        {
            return Settings.GetDeviceLocale();
        }

        public static Gameplay.Alliances.Data.AllianceLanguage GetCurrentLanguage()
        {
            return Base.Common.Settings.LanguageHelper.GetLanguage(GetCurrentCulture().Name);
        }

        /// <summary>
        /// The plain and OrUseCurrent variants all pass the stored wrapper as it is, including null
        /// before InitUser. How the extra flags change behaviour is decided inside the context
        /// classes.
        /// </summary>
        public static UserReadContext ReadUser()
        {
            return new UserReadContext(_userWrapper);
        }
        public static UserEditContext EditUser()
        {
            return new UserEditContext(_userWrapper);
        }
        public static UserReadContext ReadUserOrUseCurrent()
        {
            return new UserReadContext(_userWrapper, true);
        }
        public static UserEditContext EditUserOrUseCurrent()
        {
            return new UserEditContext(_userWrapper, true);
        }
        /// <summary>
        /// Opens the context with the third flag set and returns it only if it reports
        /// ContextOpened. Otherwise the context is disposed here and null is returned, so callers
        /// must null-check and dispose what they get.
        /// </summary>
        public static UserReadContext TryReadUser()
        {
            var context = new UserReadContext(_userWrapper, false, true);
            if (context.ContextOpened)
            {
                return context;
            }
            context.Dispose();
            return null;
        }
        public static UserEditContext TryEditUser()
        {
            var context = new UserEditContext(_userWrapper, false, true);
            if (context.ContextOpened)
            {
                return context;
            }
            context.Dispose();
            return null;
        }

        /// <summary>
        /// Must run on the main thread and only once per session; a second call without a Stop in
        /// between throws. The id is stored separately so UserId stays readable without opening a
        /// context.
        /// </summary>
        public static void InitUser(Gameplay.Users.User user, List<long> friendIds)
        {
            MainThread.CheckCurrent();

            if (_userWrapper != null)
            {
                throw new InvalidOperationException("User is already initialized in AppModel");
            }

            UserId = user.Id;
            _userWrapper = new UserWrapper(user, friendIds);

            if (user.SocialData == null)
            {
                Log.DebugFormat("Initialized user: id {0} (no social data)", user.Id);
            }
            else
            {
                Log.DebugFormat("Initialized user: id {0} / {1} / '{2}'", user.Id, user.SocialData.SocialId, user.SocialData.FullName);
            }
        }

        // do it in main thread only
        public static void Start()
        {
            MainThread.CheckCurrent();

            // Requires InitUser to have run and no thread to exist yet. Calling Start twice, or
            // before a user is set, throws InvalidOperationException.
            if (_userWrapper == null)
            {
                throw new InvalidOperationException("User must be initialized before starting model");
            }
            if (_userThread != null)
            {
                throw new InvalidOperationException("Model is already started");
            }

            Log.Debug("Starting...");

            _userThread = new UserThread();

            Log.Debug("Started");
        }

        public static void Suspend()
        {
            MainThread.CheckCurrent();
            // Before Start or after Stop there is no thread, so Suspend and Resume return without
            // doing anything.
            if (_userThread == null)
                return;

            _userThread.Suspended = true;
            Log.Debug("Suspended");
        }
        public static void Resume()
        {
            MainThread.CheckCurrent();
            if (_userThread == null)
                return;

            _userThread.Suspended = false;
            Log.Debug("Resumed");
        }

        /// <summary>
        /// Works even if Start never ran, because each step tolerates a missing thread or user.
        /// </summary>
        public static void Stop()
        {
            MainThread.CheckCurrent();

            Log.Info("Stopping...");
            // Bumped first, before anything is torn down, so the new session number is already
            // visible while the thread is disposed and the queues are reset.
            Interlocked.Increment(ref _currentUserSession);

            if (_userThread != null)
            {
                _userThread.Dispose();
                _userThread = null;
            }

            // Resetting the user event queue drops events still queued for the session that is
            // ending.
            MainThread.UserEventQueue.Reset();

            // Clearing the wrapper makes IsActive false and lets InitUser accept a new user.
            _userWrapper = null;

            UserNotes.Clear();
            AllianceNotes.Clear();
            LocationNotes.Clear();
            Ratings.Clear();

            Map.Clear();

            Social.Clear();
            AbTest.Clear();

            Log.Info("Stopped");
        }
    }
}
