/*
 * Counts login errors from the last five minutes, under a lock on the list, and turns a run of
 * them into the TimeoutMs passed to LoginCmd's error events. GetTimeout returns 30000 once more
 * than three errors fall inside that window and 0 otherwise, and OnOk forgets them all. For
 * example, four failures within two minutes give 30000, while three give 0.
 */
using System;
using System.Collections.Generic;

namespace Assets.Model.Gameplay.Login
{
    public static class LoginConnectionStatus
    {

        private const int MaxErrorsInRow = 3;
        private const int MaxTimeMinutes = 5;
        private const int Timeout = 30000;

        private static readonly List<DateTime> LastClicksTimes = new List<DateTime>();

        public static int GetTimeout()
        {
            lock (LastClicksTimes)
            {
                Clear();
                return LastClicksTimes.Count > MaxErrorsInRow ? Timeout : 0;
            }
        }

        public static void OnOk()
        {
            lock (LastClicksTimes)
            {
                LastClicksTimes.Clear();
            }
        }

        public static void OnError()
        {
            lock (LastClicksTimes)
            {
                Clear();
                LastClicksTimes.Add(DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Drops entries older than five minutes; it takes no lock itself, so callers hold one.
        /// </summary>
        private static void Clear()
        {
            LastClicksTimes.RemoveAll(d => d < (DateTime.UtcNow - TimeSpan.FromMinutes(MaxTimeMinutes)));
        }
    }
}
