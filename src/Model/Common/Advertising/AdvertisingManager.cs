/*
 * Reports marketing and tracking events to several third-party SDKs (Flurry, Crittercism,
 * Chartboost, AdX and Google Analytics) and forwards breadcrumbs to the support view model. Most
 * Report methods go through TrackEvent, which records each event under a prefixed key in local
 * settings before sending it. One-time (onlyFirst) events therefore fire at most once while that
 * key survives. Retention events compare a stored first-launch date with today. Work that may
 * start off the main thread is handed to AppModel.MainThread through DispatchOrEnqueue.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Build;
using Assets.Dependencies.Advertising;
using Assets.Dependencies.Advertising.Crittercism;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Common.Settings;
using Assets.ViewModel;
using ChartboostSDK;
using JetBrains.Annotations;

namespace Assets.Model.Common.Advertising
{
    public class AdvertisingManager
    {
        /// <summary>
        /// Prefixed to each event name to form its local settings key, for example
        /// "AdvertisingManager.complete_tutorial".
        /// </summary>
        private const string EventKeyPrefix = "AdvertisingManager.";

        /// <summary>
        /// Only gates the Crittercism breadcrumb; support breadcrumbs are sent regardless of this
        /// flag.
        /// </summary>
        private bool _isBreadcrumbsEnabled;

        /// <summary>
        /// These names are sent as they are to AdX and Google Analytics and also form the settings
        /// keys. Renaming one hides any earlier one-time record stored under the old key, so that
        /// event can fire again.
        /// </summary>
        private static class AdvertisingEvents
        {
            public const string BecomeDepositor = "become_depositor";
            public const string GameLaunch = "gamelaunches_count";
            public const string ReachesFifthLevel = "reachesfifthlevel_count";
            public const string DayOneRetention = "day_1_retention";
            public const string DaySevenRetention = "day_7_retention";
            public const string CompleteTutorial = "complete_tutorial";
            public const string WelcomeScreen = "welcome_screen";
            public const string FacebookLogin = "facebook_login";
            public const string DeepLinkLaunch = "deeplink_launch";
            public const string LoginScreen = "login_screen";
            public const string FirstLoginFromAccount = "firstLoginFromAccount";
            public const string FaqShow = "faqShow";
            public const string ForumShow = "forumShow";
            public const string FbGroupShow = "fbGroupShow";
            public const string InstagramShow = "instagramShow";
            public const string TwitterShow = "twitterShow";
            public const string ProcessPaymentsShow = "processPaymentsShow";
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public void SetUserId(string userId)
        {
            Flurry.SetUserId(userId);
            Crittercism.SetUsername(userId);
            AppViewModel.Support.SetUserId(userId);
        }

        public void SetCrittercismBreadcrumbEnabled(bool isEnabled)
        {
            _isBreadcrumbsEnabled = isEnabled;
        }

        /// <summary>
        /// Removes only the FirstLoginFromAccount record; every other tracked event keeps its key
        /// across logouts.
        /// </summary>
        public void Logout()
        {
            LocalSettings localSettings = AppModel.Settings.Local;

            string settingKey = EventKeyPrefix + AdvertisingEvents.FirstLoginFromAccount;
            bool keyExist = localSettings.IsExist(settingKey);

            if (keyExist)
            {
                localSettings.DeleteKey(settingKey);
            }

            localSettings.Save();
        }

        public void ReportIntroScreen()
        {
            TrackEvent(AdvertisingEvents.WelcomeScreen);
        }

        public void ReportLoginScreen()
        {
            TrackEvent(AdvertisingEvents.LoginScreen);
        }

        /// <summary>
        /// Marshalled to the main thread. The event is one-time, so repeated Facebook logins are
        /// reported once.
        /// </summary>
        public void ReportFacebookLogin()
        {
            AppModel.MainThread.DispatchOrEnqueue("Facebook login tracking", () =>
            {
                TrackEvent(AdvertisingEvents.FacebookLogin, true);
            });
        }

        public void ReportDeeplinkLaunch()
        {
            AppModel.MainThread.DispatchOrEnqueue("Deeplink tracking", () =>
            {
                TrackEvent(AdvertisingEvents.DeepLinkLaunch);
            });
        }

        /// <summary>
        /// Sends to the SDKs directly without touching settings, so these calls are not
        /// deduplicated.
        /// </summary>
        public void ReportAppStart()
        {
            Log.Info("Report AppStart to advertising libs");
            AdXTracking.ReportAppOpen(BuildSettings.AdxClientId, BuildSettings.AppleItunesId);
            Chartboost.CreateReceiver();
            Flurry.OnStartSession(BuildSettings.FlurryAppClientId);
        }

        /// <summary>
        /// Order matters on a fresh install. The day-one check stores FirstLaunchDate and returns,
        /// and the day-seven check then finds today's date, which can never equal seven days ago.
        /// </summary>
        public void ReportGameSessionStart()
        {
            ReportGameLaunch();
            TryReportDayOneRetention();
            TryReportDaySevenRetention();
        }

        public void ReportAppStop()
        {
            Flurry.OnEndSession();
        }

        /// <summary>
        /// Not one-time: every call sends the event again.
        /// </summary>
        public void ReportGameLaunch()
        {
            TrackEvent(AdvertisingEvents.GameLaunch);
        }

        public void TryReportBecomeDepositor()
        {
            TrackEvent(AdvertisingEvents.BecomeDepositor, true);
        }

        public void TryReportReachesFifthLevel()
        {
            TrackEvent(AdvertisingEvents.ReachesFifthLevel, true);
        }

        public void TryReportDayOneRetention()
        {
            TrackDateRetention(AdvertisingEvents.DayOneRetention, 1);
        }

        public void TryReportDaySevenRetention()
        {
            TrackDateRetention(AdvertisingEvents.DaySevenRetention, 7);
        }

        public void TryReportCompleteTutorial()
        {
            TrackEvent(AdvertisingEvents.CompleteTutorial, true);
        }

        public void ReportFaqShow()
        {
            TrackEvent(AdvertisingEvents.FaqShow);
        }

        public void ReportForumShow()
        {
            TrackEvent(AdvertisingEvents.ForumShow);
        }

        public void ReportFacebookGroupShow()
        {
            TrackEvent(AdvertisingEvents.FbGroupShow);
        }

        public void ReportInstagramShow()
        {
            TrackEvent(AdvertisingEvents.InstagramShow);
        }

        public void ReportTwitterShow()
        {
            TrackEvent(AdvertisingEvents.TwitterShow);
        }

        public void ReportProcessPaymentsShow()
        {
            TrackEvent(AdvertisingEvents.ProcessPaymentsShow);
        }

        /// <summary>
        /// Parameters may be null. The Flurry call itself always goes through the main-thread
        /// dispatcher.
        /// </summary>
        public void LogEvent(
            string eventName,
            Dictionary<string, string> parameters = null)
        {
            AppModel.MainThread.DispatchOrEnqueue("Flurry event", () => { Flurry.LogEvent(eventName, parameters); });
        }

        /// <summary>
        /// On the main thread both calls run immediately; from other threads each is queued
        /// separately. The enable flag is checked at call time, so disabling it later does not
        /// cancel a breadcrumb that is already queued.
        /// </summary>
        public void LeaveBreadcrumb(string b)
        {
            if (AppModel.MainThread.IsCurrentUnsafe)
            {
                if (_isBreadcrumbsEnabled)
                {
                    Dependencies.Advertising.Crittercism.Crittercism.LeaveBreadcrumb(b);
                }
                AppViewModel.Support.LeaveBradcrumb(b);
            }
            else
            {
                if (_isBreadcrumbsEnabled)
                {
                    AppModel.MainThread.DispatchOrEnqueue("Crittercism breadcrumb", () => { Dependencies.Advertising.Crittercism.Crittercism.LeaveBreadcrumb(b); });
                }
                AppModel.MainThread.DispatchOrEnqueue("Helpshift breadcrumb", () => { AppViewModel.Support.LeaveBradcrumb(b); });
            }
        }

        /// <summary>
        /// Returns false only when onlyFirst is set and the key already exists. Otherwise it writes
        /// "true" under the key, saves, sends to AdX with empty extra fields and to Google
        /// Analytics with category "main", and returns true. Settings are saved before sending, so
        /// a failing SDK call still leaves the event marked as tracked.
        /// </summary>
        private bool TrackEvent([NotNull] string eventName, bool onlyFirst = false)
        {
            var localSettings  = AppModel.Settings.Local;
            var fullName = string.Format("{0}{1}", EventKeyPrefix, eventName);
            var isEventAlreadyExist = localSettings .IsExist(fullName);

            if (isEventAlreadyExist && onlyFirst)
            {
                return false;
            }

            localSettings .SetString(fullName, "true");
            localSettings .Save();
            AdXTracking.SendAdXEvent(
                BuildSettings.AdxClientId,
                eventName,
                string.Empty,
                string.Empty);
            Dependencies.Advertising.GoogleAnalyticsV3.GoogleAnalyticsV3.getInstance().LogEvent(
                new EventHitBuilder()
                    .SetEventCategory("main")
                    .SetEventAction(eventName));

            Log.InfoFormat("Event [Name={0}] was tracked", eventName);

            return true;
        }

        /// <summary>
        /// Stores DateTime.ToBinary of the first launch and fires the one-time event only on the
        /// calendar day exactly days after it. Example: with the first launch on day D and days =
        /// 7, the event fires in a session on day D + 7 and on no other day. A user who skips that
        /// day never triggers it.
        /// </summary>
        private bool TrackDateRetention(
            [NotNull] string eventName,
            int days)
        {
            var settings = AppModel.Settings.Local;
            if (!settings.IsExist("FirstLaunchDate"))
            {
                settings.SetString("FirstLaunchDate", DateTime.Now.ToBinary().ToString());
                settings.Save();
                return false;
            }

            var dateTimeBinaryStr = settings.GetString("FirstLaunchDate");
            long dateTimeBinary;
            // A corrupt stored value is replaced with now, which restarts the retention window
            // from this launch.
            if (!long.TryParse(dateTimeBinaryStr, out dateTimeBinary))
            {
                Log.ErrorFormat(
                    "Cannot parse DateTime long from settings\nValue: '{0}'",
                    dateTimeBinaryStr);
                settings.SetString("FirstLaunchDate", DateTime.Now.ToBinary().ToString());
                settings.Save();
                return false;
            }

            // Only the Date parts are compared, both taken from local time, so the hour of the
            // first launch does not matter.
            if (DateTime.FromBinary(dateTimeBinary).Date ==
                DateTime.Now.AddDays(-days).Date)
            {
                return TrackEvent(eventName, true);
            }

            return false;
        }
    }
}
