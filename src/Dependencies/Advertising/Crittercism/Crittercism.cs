using System;

namespace Assets.Dependencies.Advertising.Crittercism
{
    /// <summary>
    /// Hands crash reports, breadcrumbs and the user name to the Crittercism crash reporter of the
    /// device. No crash reporter runs on this platform, so every call does nothing. It must not
    /// log: the logger calls LogHandledException for each error it writes.
    /// </summary>
    public static class Crittercism
    {
        public static void Init(string deviceModel)
        {
        }

        public static void SetUsername(string username)
        {
        }

        public static void LeaveBreadcrumb(string breadcrumb)
        {
        }

        public static void LogHandledException(Exception exception)
        {
        }
    }
}
