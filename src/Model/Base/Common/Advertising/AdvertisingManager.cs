using System;
using System.Reflection;
using Assets.Dependencies.Advertising.Adjust;
using Assets.Dependencies.Advertising.AppSee;
using Assets.Dependencies.Advertising.Crittercism;
using Assets.Dependencies.Advertising.GoogleAnalyticsV3;
using Assets.Dependencies.Advertising.MAT;
using Assets.Build;
using Assets.Dependencies.Kayako;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base;
using UnityEngine;

#pragma warning disable 161

namespace Assets.Model.Base.Common.Advertising
{
    public class AdvertisingManager
    {
        private const string BecomeDepositor = "become_depositor";
        private const string GameLaunch = "gamelaunches_count";
        private const string ReachesFifthLevel = "reachesfifthlevel_count";
        private const string ReachesTenthLevel = "reaches10level_count";
        private const string DayOneRetention = "day_1_retention";
        private const string DaySevenRetention = "day_7_retention";
        private const string CompleteTutorial = "complete_tutorial";

        private const string WelcomeScreen = "welcome_screen";
        private const string JoinOrCreateAlliance = "joinorcreatealliance";
        private const string FacebookLogin = "facebook_login";
        private const string DeepLinkLaunch = "deeplink_launch";
        private const string LoginScreen = "login_screen";
        private const string FirstLoginFromAccount = "firstLoginFromAccount";
        private const string FaqShow = "faqShow";
        private const string ConversationShow = "conversationShow";
        private const string ForumShow = "forumShow";
        private const string FbGroupShow = "fbGroupShow";
        private const string SuccessfullyInvitation = "successfullyInvitation";
        private const string FiveMinutsInGame = "fiveMinutsIngame";
        private const string InstagramShow = "instagramShow";
        private const string TwitterShow = "twitterShow";
        private const string ProcessPaymentsShow = "processPaymentsShow";

        private const string EventKeyPrefix = "AdvertisingManager.";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly DateTime _appStartTime = DateTime.Now;
        private bool _needTrackFiveMinuts = true;

        private bool _isBreadcrumbsEnabled;

        public void SetUserId(string userId)
        {
            Crittercism.SetUsername(userId);
            AppViewModel.KayakoSupport.SetUserId(userId);
            HasOffersPlugin.SetUserId(userId);
            AppSeePlugin.SetUserId(userId);
        }

        public void SetCrittercismBreadcrumbEnabled(bool isEnabled)
        {
            _isBreadcrumbsEnabled = isEnabled;
        }

        public void Logout()
        {
            LocalSettings localSettings = AppModel.Settings.Local;

            string settingKey = EventKeyPrefix + FirstLoginFromAccount;
            bool keyExist = localSettings.IsExist(settingKey);

            if (keyExist)
            {
                localSettings.DeleteKey(settingKey);
            }

            localSettings.Save();
        }

        public void ReportAppStart()
        {
            Log.Info("Report AppStart to advertising libs");
        }

        public void ReportGameSessionStart()
        {
            ReportGameLaunch();
            TryReportDayOneRetention();
            TryReportDaySevenRetention();
            AppModel.Social.Facebook.TrackingManager.LogAppLaunch();
            AppModel.Social.Facebook.TrackingManager.LogAppInstall();
        }

        public void ReportAppStop()
        {
        }

        public void ReportGameLaunch()
        {
            TrackEvent(GameLaunch, false, TrackingServices.GoogleAnalytics);
        }

        public void TryReportBecomeDepositor()
        {
            TrackEvent(BecomeDepositor, true, TrackingServices.All);
        }

        public void ReportIntroScreen()
        {
            TrackEvent(WelcomeScreen, false, TrackingServices.GoogleAnalytics);
        }

        public void ReportLoginScreen()
        {
            TrackEvent(LoginScreen, false, TrackingServices.GoogleAnalytics);
        }

        public void ReportJoinOrCreateAlliance()
        {
            AppModel.MainThread.DispatchOrEnqueue("JoinOrCreateAlliance tracking", () =>
            {
                TrackEvent(JoinOrCreateAlliance, false, TrackingServices.HasOffers | TrackingServices.Adjust);
            });
        }

        public void ReportFacebookLogin()
        {
            AppModel.MainThread.DispatchOrEnqueue("Facebook login tracking", () =>
            {
                TrackEvent(FacebookLogin, true, TrackingServices.HasOffers | TrackingServices.Adjust);
            });
        }

        public void ReportDeeplinkLaunch()
        {
            AppModel.MainThread.DispatchOrEnqueue("Deeplink tracking", () =>
            {
                TrackEvent(DeepLinkLaunch, false, TrackingServices.HasOffers);
            });
        }

        public void TryReportSuccessfullyInvitation()
        {
            if (!AppModel.IsActive)
                return;

            int newKnownInvites;
            using (var context = AppModel.ReadUser())
            {
                newKnownInvites = context.Invitation.AcceptedInvitations.Count;
            }

            int knownInvites = AppModel.Settings.KnownAcceptedInvitesCount;
            if (newKnownInvites > knownInvites)
            {
                AppModel.MainThread.DispatchOrEnqueue("Successfully invitation tracking", () =>
                {
                    TrackEvent(SuccessfullyInvitation, false, TrackingServices.HasOffers);
                });
                AppModel.Settings.KnownAcceptedInvitesCount = newKnownInvites;
            }
        }

        public void TryReportReachesLevel(int level)
        {
            SetUserLevelForPlugins(level);

            if (level >= 5)
            {
                TrackEvent(ReachesFifthLevel, true, TrackingServices.All);
            }
            if (level >= 10)
            {
                TrackEvent(ReachesTenthLevel, true, TrackingServices.All);
            }
        }

        public void TryReportFirstLogin()
        {
            TrackEvent(FirstLoginFromAccount, true, TrackingServices.HasOffers);
        }

        public void TryReportDayOneRetention()
        {
            TrackDateRetention(DayOneRetention, 1);
        }

        public void TryReportDaySevenRetention()
        {
           TrackDateRetention(DaySevenRetention, 7);
        }

        public void TryReportCompleteTutorial()
        {
            TrackEvent(CompleteTutorial, true, TrackingServices.All);
        }

        public void ReportFaqShow()
        {
            TrackEvent(FaqShow, false, TrackingServices.GoogleAnalytics);
        }

        public void ReportForumShow()
        {
            TrackEvent(ForumShow, false, TrackingServices.GoogleAnalytics);
        }

        public void ReportConversationShow()
        {
            TrackEvent(ConversationShow, false, TrackingServices.GoogleAnalytics);
        }

        public void ReportFacebookGroupShow()
        {
            TrackEvent(FbGroupShow, false, TrackingServices.GoogleAnalytics);
        }

        public void ReportInstagramShow()
        {
            TrackEvent(InstagramShow, false, TrackingServices.GoogleAnalytics);
        }

        public void ReportTwitterShow()
        {
            TrackEvent(TwitterShow, false, TrackingServices.GoogleAnalytics);
        }

        public void ReportProcessPaymentsShow()
        {
            TrackEvent(ProcessPaymentsShow, false, TrackingServices.GoogleAnalytics);
        }

        public void TryTrackIngameTime()
        {
            DateTime now = DateTime.Now;
            if (_needTrackFiveMinuts && now - _appStartTime > TimeSpan.FromMinutes(5))
            {
                _needTrackFiveMinuts = false;
                ReportTimeInGame(FiveMinutsInGame);
            }
        }

        public void LeaveBreadcrumb(string text)
        {
            if (KayakoSupportManager.CanUse)
            {
                KayakoSupportManager.LeaveBreadcrumbs(text);
            }

            if (AppModel.MainThread.IsCurrentUnsafe)
            {
                if (_isBreadcrumbsEnabled)
                {
                    Crittercism.LeaveBreadcrumb(text);
                }
            }
            else
            {
                if (_isBreadcrumbsEnabled)
                {
                    AppModel.MainThread.DispatchOrEnqueue("Crittercism breadcrumb", () =>
                    {
                        Crittercism.LeaveBreadcrumb(text);
                    });
                }
            }
        }

        private bool TrackEvent(string eventName, bool onlyFirst, TrackingServices services = TrackingServices.All)
        {
            LocalSettings localSettings = AppModel.Settings.Local;
            string settingKey = EventKeyPrefix + eventName;
            bool keyExist = localSettings.IsExist(settingKey);

            if (keyExist)
            {
                if (onlyFirst) return false;
            }
            localSettings.SetString(settingKey, "true");
            localSettings.Save();

            if ((services & TrackingServices.GoogleAnalytics) == TrackingServices.GoogleAnalytics)
            {
                GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("main").SetEventAction(eventName));
            }
            if ((services & TrackingServices.HasOffers) == TrackingServices.HasOffers)
            {
                HasOffersPlugin.TrackEvent(eventName);
            }
            if ((services & TrackingServices.Adjust) == TrackingServices.Adjust)
            {
                string adjustToken = GetTokenForAdjustEvent(eventName);
                if (adjustToken == null)
                {
                    Log.ErrorFormat("Event [Name={0}] hasn't token!", eventName);
                    return false;
                }

                AdjustPlugin.TrackEvent(adjustToken);
            }

            Log.InfoFormat("Event [Name={0}] was tracked", eventName);
            return true;
        }

        private bool TrackDateRetention(string eventName, int days)
        {
            LocalSettings localSettings = AppModel.Settings.Local;

            const string key = "FirstLaunchDate";
            if (!localSettings.IsExist(key))
            {
                localSettings.SetString(key, DateTime.Now.ToBinary().ToString());
                localSettings.Save();
                return false;
            }

            string dateServerStr = localSettings.GetString(key);

            long dateServerBinary;
            if (!long.TryParse(dateServerStr, out dateServerBinary))
            {
                Log.ErrorFormat("Cannot parse DateTime long from settings\nValue: '{0}'", dateServerStr);
                localSettings.SetString(key, DateTime.Now.ToBinary().ToString());
                localSettings.Save();
                return false;
            }
            var dateServer = DateTime.FromBinary(dateServerBinary);

            return dateServer.Date == DateTime.Now.AddDays(-days).Date &&
                   (TrackEvent(eventName, true, TrackingServices.All));
        }

        private void SetUserLevelForPlugins(int level)
        {
            HasOffersPlugin.SetUserLevel(level);
        }

        private void ReportTimeInGame(string eventName)
        {
            AppModel.MainThread.DispatchOrEnqueue("Ingame time tracking", () =>
            {
                TrackEvent(eventName, true, TrackingServices.HasOffers | TrackingServices.Adjust);
            });
        }

        private static string GetTokenForAdjustEvent(string name)
        {
            return name == null ? null : GetTokenForEvent(name);
        }

        private static string GetTokenForEvent(string name)
        {
            switch (name)
            {
                case BecomeDepositor:
                    return BuildSettings.AdjustEventBecomeDepositor;

                case CompleteTutorial:
                    return BuildSettings.AdjustEventCompleteTutorial;

                case DayOneRetention:
                    return BuildSettings.AdjustEventDay1Retention;

                case DaySevenRetention:
                    return BuildSettings.AdjustEventDay7Retention;

                case FacebookLogin:
                    return BuildSettings.AdjustEventFbLogin;

                case JoinOrCreateAlliance:
                    return BuildSettings.AdjustEventJoinOrCreateAlliance;

                case ReachesFifthLevel:
                    return BuildSettings.AdjustEventReaches5Level;

                case ReachesTenthLevel:
                    return BuildSettings.AdjustEventReaches10Level;

                case FiveMinutsInGame:
                    return BuildSettings.AdjustEventFiveMinutsInGame;
            }
            return null;
        }

        [Flags]
        private enum TrackingServices
        {
            GoogleAnalytics = 1,
            HasOffers = 2,
            Adjust = 4,
            All = GoogleAnalytics | HasOffers | Adjust
        }
    }
}
