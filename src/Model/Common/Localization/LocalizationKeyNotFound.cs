/*
 * An exception that keeps the missing localization key in Key and quotes it in the message, so
 * handlers for InvalidOperationException also catch it.
 */
using System;

namespace Assets.Model.Common.Localization
{
    /// <summary>
    /// Используется политикой <see cref="LocalizationPolicyThrowException"/>.
    /// </summary>
    public class LocalizationKeyNotFound : InvalidOperationException
    {
        public LocalizationKeyNotFound(string key) : base(string.Format("Localization key \"{0}\" not found.", key))
        {
            Key = key;
        }

        public string Key { get; private set; }
    }
}
