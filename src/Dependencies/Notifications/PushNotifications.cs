using System;

namespace Assets.Dependencies.Notifications
{
    /// <summary>
    /// Registers the device with the push service and passes on its token and its messages. This
    /// platform has no push service, so no token and no message ever comes.
    /// </summary>
    public static class PushNotifications
    {
        /// <summary>
        /// The callback gets the device token once the device is registered.
        /// </summary>
        public static void AddRegisteredCallback(Action<string> callback)
        {
        }

        /// <summary>
        /// The callback gets each push message as it arrives.
        /// </summary>
        public static void AddMessageReceiveCallback(Action<string> callback)
        {
        }

        public static void RegisterNotificationToken()
        {
        }
    }
}
