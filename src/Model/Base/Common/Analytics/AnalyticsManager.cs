using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Advertising.AppSee;
using Assets.Dependencies.Advertising.GoogleAnalyticsV3;
using Assets.Dependencies.Logging;
using Assets.Dependencies.Notifications;
using Assets.Model.Base.Common.Analytics.Commands;
using Assets.Model.Base.Common.Analytics.Data;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Tracking;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

#pragma warning disable 161

namespace Assets.Model.Base.Common.Analytics
{
    public class AnalyticsManager
    {
        private const int OpenFromTray = 0;
        private const int OpenFromIcon = 1;
        private const int OpenFromNotification = 2;

        private static readonly TimeSpan NotificationTimeout = TimeSpan.FromMinutes(30);

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool _isStarting;

        public void LogScreen(string screen)
        {
            if (string.IsNullOrEmpty(screen)) return;
            try
            {
                GoogleAnalyticsV3.getInstance().LogScreen(screen);
                AppSeePlugin.StartScreen(screen);
            }
            catch (Exception e)
            {
                Log.Error("Failed to send screen to Google Analytics", e);
            }
        }

        public void LogEvent(string category, string action, string label = null, long count = 0)
        {
            if (string.IsNullOrEmpty(category))
            {
                Log.Warn("Empty category name");
                return;
            }
            if (string.IsNullOrEmpty(action))
            {
                Log.Warn("Empty action name");
                return;
            }
            try
            {
                GoogleAnalyticsV3.getInstance().LogEvent(category, action, label, count);
            }
            catch (Exception e)
            {
                Log.Error("Failed to send event to Google Analytics", e);
            }
        }

        public void TrackGuideButton(GuideButtonType type)
        {
            try
            {
                if (!AppModel.IsActive) return;

                var cmd = new TrackGuideButtonClickCmd(type);
                cmd.Execute();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        public void TryLogBattleReportAction(long messageId, LogBattleAction action)
        {
            if (!AppModel.BackgroundGameCmdAllowed) return;

            try
            {
                switch (action)
                {
                    case LogBattleAction.Opening:
                        new LogBattleReportOpeningCmd(messageId).Execute();
                        break;
                    case LogBattleAction.Finish:
                        new LogBattleReportFinishCmd(messageId).Execute();
                        break;
                    case LogBattleAction.Cancel:
                        new LogBattleReportCancelingCmd(messageId).Execute();
                        break;
                    default:
                        Log.Error("Unknown LogBattleAction type");
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        public void LogRateResult(RateType type, int mark, bool isGood)
        {
            new TrackRateResultCmd(type, mark, isGood).Execute();

            string actionIdentifier = RateTypeHelper.GetTypeName(type);
            LogEvent(EventCategory.Rate.ToString(), actionIdentifier);
        }

        public void TrackNotificationAtMomemt()
        {
            try
            {
                int openReason = NotificationsNativeHelper.GetOpenReason();
                switch (openReason)
                {
                    case OpenFromTray:
                        TrackNotifications(PushNotificationClientActionId.OpenAfterTrayClick, false);
                        break;
                    case OpenFromIcon:
                        TrackNotifications(PushNotificationClientActionId.OpenAfterIconClick, false);
                        break;
                    case OpenFromNotification:
                        TrackNotifications(PushNotificationClientActionId.OpenAfterNotificationClick, false);
                        break;
                    default:
                        Log.Error("Unknown open reason");
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        public void TrackNotificationAtLaunch()
        {
            try
            {
                int openReason = NotificationsNativeHelper.GetOpenReason();
                bool openWithNotification = openReason == OpenFromNotification;
                var actionId = openWithNotification ? PushNotificationClientActionId.LaunchAfterNotificationClick
                    : PushNotificationClientActionId.LaunchAfterIconClick;
                TrackNotifications(actionId, true);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        public void LogViralitySharing(int form, bool buttonClicked, string appName = null, long? questId = null)
        {
            var cmd = new LogViralitySharingCmd(form, buttonClicked, appName, questId);
            cmd.Execute();
        }

        private void TrackNotifications(PushNotificationClientActionId actionId, bool isNewGame)
        {
            if (_isStarting) return;
            if (!AppModel.IsActive || (!isNewGame && AppModel.Settings.Features.NotificationTrackingDisabled)) return;

            if (!CheckTimeout(actionId))
            {
                NotificationsNativeHelper.ChangeLastActionId(actionId);
            }
            List<PushNotificationClientAction> data = GetAllNotification();

            if (data == null || data.Count == 0) return;

            _isStarting = true;

            var cmd = new LogNotificationClientActionsCmd(data);
            cmd.IfOk(cmd2 =>
            {
                NotificationsNativeHelper.RemoveNotifications();
            }).IfError(cmd2 =>
            {
                NotificationsNativeHelper.ChangeLastActionId(actionId);
            }).IfFinished(cmd2 =>
            {
                _isStarting = false;
            });
            cmd.Execute();
        }

        private static List<PushNotificationClientAction> GetAllNotification()
        {
            var json = NotificationsNativeHelper.GetAllNotificationsJson();
            if (string.IsNullOrEmpty(json)) return null;

            IEnumerable<NotificationData> notifications = GetNotifications(json);
            if (notifications == null) return null;

            var result = new List<PushNotificationClientAction>();
            foreach (NotificationData notification in notifications)
            {
                if (notification == null)
                {
                    Log.Warn("Error at parsing notification data");
                    continue;
                }
                result.Add(new PushNotificationClientAction
                {
                    ActionId = (PushNotificationClientActionId) notification.Action,
                    LocalNotification = notification.isLocal,
                    PushNotificationTypeId = notification.TypeId,
                    ReceivingDate = notification.ReceivingDate,
                    GroupId = notification.GroupId,
                    DeeplinkTarget = notification.DeeplinkTargetForm,
                    DeeplinkSource = notification.DeeplinkSource
                });
            }

            return result;
        }

        private static bool CheckTimeout(PushNotificationClientActionId actionId)
        {
            try
            {
                bool isLaunch = actionId == PushNotificationClientActionId.OpenAfterTrayClick ||
                                actionId == PushNotificationClientActionId.OpenAfterIconClick ||
                                actionId == PushNotificationClientActionId.LaunchAfterIconClick;
                if (!isLaunch) return false;

                string datetime = NotificationsNativeHelper.GetLastNotificationDate();
                if (string.IsNullOrEmpty(datetime)) return false;

                var lastActionDate = JsonMain.FromJsonStr<DateTime>(datetime, false);
                if (lastActionDate == default(DateTime)) return false;

                return AppModel.ServerTime.UtcNow - lastActionDate > NotificationTimeout;
            }
            catch (Exception e)
            {
                Log.Error(e);
                return false;
            }
        }

        private static IEnumerable<NotificationData> GetNotifications(string json)
        {
            return JsonMain.FromJsonStr<List<string>>(json, false)?.Select(notificationJson => JsonMain.FromJsonStr<NotificationData>(notificationJson, false));
        }
    }
}
