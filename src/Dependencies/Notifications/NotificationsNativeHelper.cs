using Assets.Model.Base.Gameplay.Tracking;

namespace Assets.Dependencies.Notifications
{
    /// <summary>
    /// Reads what the device recorded about the notifications the user opened. This platform
    /// shows no notifications, so there is never a record.
    /// </summary>
    public static class NotificationsNativeHelper
    {
        /// <summary>
        /// Opened from the icon.
        /// </summary>
        private const int OpenFromIcon = 1;

        public static int GetOpenReason()
        {
            return OpenFromIcon;
        }

        /// <summary>
        /// Null: no notification was received.
        /// </summary>
        public static string GetAllNotificationsJson()
        {
            return null;
        }

        public static string GetLastNotificationDate()
        {
            return null;
        }

        public static void ChangeLastActionId(PushNotificationClientActionId actionId)
        {
        }

        public static void RemoveNotifications()
        {
        }
    }
}
