using System;
using System.Collections.Generic;

namespace Assets.Dependencies.Notifications
{
    /// <summary>
    /// Reminders that the device shows when their time comes. This platform has no notification
    /// tray: they are kept in a list, one per id, and never shown.
    /// </summary>
    public static class LocalNotifications
    {
        private class Notification
        {
            public int Id;
            public bool EnableSound;
            public string Title;
            public string Message;
            public DateTime FireTimeUtc;
        }

        private static readonly List<Notification> Scheduled = new List<Notification>();

        public static void Init()
        {
        }

        /// <summary>
        /// Replaces any reminder scheduled under the same id.
        /// </summary>
        public static void Schedule(int id, bool enableSound, string title, string message, int secondsFromNow)
        {
            Cancel(id);
            Scheduled.Add(new Notification
            {
                Id = id,
                EnableSound = enableSound,
                Title = title,
                Message = message,
                FireTimeUtc = DateTime.UtcNow.AddSeconds(secondsFromNow)
            });
        }

        public static void Cancel(int id)
        {
            Scheduled.RemoveAll(n => n.Id == id);
        }
    }
}
