/*
 * Stores and loads objects as JSON strings in key-value settings, and both methods first check
 * that they run on the main thread. Get reads the string stored under the key in the local
 * settings and returns the deserialized object. It returns null when nothing is stored or when
 * deserialization fails, and with deleteIfBroken set it also removes the failing key. Set
 * serializes the object and saves the store.
 */
using Assets.Model.Common.Settings;
using Assets.Model.Common.Logging;
namespace Assets.Model.Base.Common.Settings
{
    using System;
    using System.Reflection;
    using Assets.Dependencies.Logging;
    using Assets.Serialization;

    public static class SettingsExtensions
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static T Get<T>(this ISettings settings, string key, bool deleteIfBroken) where T : class
        {
            AppModel.MainThread.CheckCurrent();
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            T result = null;
            try
            {
                var json = AppModel.Settings.Local.GetString(key);
                if (!string.IsNullOrEmpty(json))
                {
                    result = JsonC.FromJsonStr<T>(json);
                }
            }
            catch (Exception e)
            {
                // Without deleteIfBroken the unreadable entry stays in place and only the error is
                // logged; either way the method returns null.
                if (!deleteIfBroken)
                {
                    Log.Error(string.Format("Failed to load local saved user data!\nKey: '{0}'", key), e);
                }
                else
                {
                    Log.Error(string.Format("Failed to load local saved user data! Saved data will be reseted!\nKey: '{0}'", key), e);
                    settings.DeleteKey(key);
                    // The key is removed and the store is saved at once, rather than waiting for a
                    // later save.
                    settings.Save();
                }
            }

            return result;
        }

        public static void Set<T>(this ISettings settings, string key, T data) where T : class
        {
            AppModel.MainThread.CheckCurrent();
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            settings.SetString(key, JsonC.ToJsonStr(data));
            // Every call saves the store, so several Set calls in a row each trigger their own
            // save.
            settings.Save();
        }
    }
}
