/*
 * Tracks the head of the user's notification queue and feeds it to a popup view. Refresh runs when
 * the model raises NotificationAdded; it only records the display mode and type and raises
 * OnNotificationAdded, while PeekNotification and DequeueNotification fill the child contexts
 * through ShowNotification. _currentNotification is the shared state: ShowNotification uses it to
 * skip re-filling for the same notification, Refresh and GetDisplayMode compare against it, and
 * OnClick acts on it. The static checks read the queue head and VIP level to decide whether
 * daily-quest popups should be displayed.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Misc;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.ViewModel.Base.Controls.NotificationPopup
{
    public class NotificationsContext : RefreshableContext
    {
        public readonly QuestRewardNotificationContext QuestReward = new QuestRewardNotificationContext();
        public readonly NotificationInfoContext NotificationInfo = new NotificationInfoContext();

        public readonly IntProperty ContentTypeId = new IntProperty();
        public readonly BoolProperty IsClickable = new BoolProperty();
        public UiNotificationTypeId CurrentNotificationTypeId;

        private Notification _currentNotification;

        public event Action<bool> OnClose;
        public event Action OnNotificationAdded;
        public NotificationDisplayMode DisplayMode { get; private set; }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Notifications.NotificationAdded);
        }

        protected override void Refresh(UserReadContext user)
        {
            var notification = user.Notifications.Peek();

            // Refresh does nothing for an empty queue or when the head is the notification already
            // shown, so repeated NotificationAdded events for the same head raise
            // OnNotificationAdded once.
            if (notification == null || notification == _currentNotification)
            {
                return;
            }

            // Computed before anything changes _currentNotification, so the mode is derived from
            // the new head and the previously shown notification; Refresh itself never updates
            // _currentNotification.
            DisplayMode = NotificationHelper.GetDisplayMode(notification, _currentNotification);

            CurrentNotificationTypeId = notification.TypeId;
            if (OnNotificationAdded != null)
            {
                OnNotificationAdded();
            }

        }

        /// <summary>
        /// Shows the queue head without removing it. Returns false when
        /// NotificationsWrapperReadOnly reports a count of zero (no user context is opened then) or
        /// when the head is null.
        /// </summary>
        public bool PeekNotification()
        {
            if (NotificationsWrapperReadOnly.Count == 0)
            {
                return false;
            }

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                return ShowNotification(user, user.Notifications.Peek());
            }
        }

        /// <summary>
        /// Removes the head and shows it, so the removed notification becomes _currentNotification
        /// and stays the target of OnClick.
        /// </summary>
        public bool DequeueNotification()
        {
            if (NotificationsWrapperReadOnly.Count == 0)
            {
                return false;
            }

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                return ShowNotification(user, user.Notifications.Dequeue());
            }
        }

        public void SkipAllNotifications()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                user.Notifications.Clear();
            }
            // Forgetting the shown notification means a later notification is always treated as
            // new, and OnClick does nothing until another one is shown.
            _currentNotification = null;
        }

        /// <summary>
        /// Drops the head without showing it and without touching _currentNotification.
        /// </summary>
        public void SkipFirstNotification()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                user.Notifications.Dequeue();
            }
        }

        private bool ShowNotification(UserReadContext user, Notification notification)
        {
            if (notification == null)
            {
                return false;
            }

            // Returns true without re-filling the child contexts, so peeking the same head twice
            // costs nothing.
            if (notification == _currentNotification)
            {
                return true;
            }

            _currentNotification = notification;

            var contentType = NotificationHelper.GetContentType(notification.TypeId);
            // Published as an int for the view to choose its layout; only QuestReward content
            // fills QuestReward, every other content type fills NotificationInfo, and the unused
            // child keeps its earlier data.
            ContentTypeId.Set((int)contentType);
            switch (contentType)
            {
                case NotificationHelper.NotificationContentType.QuestReward:
                    QuestReward.Set(user, notification);
                    break;
                default:
                    NotificationInfo.Set(user, notification);
                    break;
            }

            IsClickable.Set(NotificationHelper.CheckIfIsClickable(notification.TypeId));

            return true;
        }

        /// <summary>
        /// False on an empty queue; otherwise true unless the VIP level is 7 to 10 inclusive and
        /// the head is one of the three daily-quest-completed types. Example: level 8 with
        /// PersonalDailyQuestCompleted gives false, level 11 with the same type gives true.
        /// </summary>
        public static bool CheckDailyQuestCompletedDisplay()
        {
            var types = new[]
                            {
                                UiNotificationTypeId.AllianceDailyQuestCompleted,
                                UiNotificationTypeId.PersonalDailyQuestCompleted,
                                UiNotificationTypeId.VipDailyQuestCompleted
                            };

            int vipLevel;
            Notification notification;
            // The values are copied out so the user context is disposed before the rule is
            // evaluated.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                notification = user.Notifications.Peek();
                vipLevel = user.Vip.VipLevel;
            }

            if (notification == null)
            {
                return false;
            }

            return vipLevel < 7
                   || vipLevel > 10
                   || !types.Contains(notification.TypeId);
        }

        /// <summary>
        /// Same VIP 7 to 10 rule as above, applied to DailyQuestAwardReceived and evaluated while
        /// the user context is still open.
        /// </summary>
        public static bool CheckDailyQuestAwardDisplay()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var notification = user.Notifications.Peek();
                if (notification == null)
                {
                    return false;
                }

                int vipLevel = user.Vip.VipLevel;
                return vipLevel < 7
                       || vipLevel > 10
                       || notification.TypeId != UiNotificationTypeId.DailyQuestAwardReceived;
            }
        }

        /// <summary>
        /// Nothing happens unless a notification has been shown; OnClose subscribers receive true
        /// after the click is handled.
        /// </summary>
        public void OnClick()
        {
            if (_currentNotification == null)
            {
                return;
            }

            NotificationHelper.ClickNotification(_currentNotification);
            if (OnClose != null)
            {
                OnClose(true);
            }
        }
    }
}
