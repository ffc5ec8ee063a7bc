namespace Assets.Model.Common.Localization
{
    /// <summary>
    /// Выкидывает исключение <see cref="LocalizationKeyNotFound"/> (рекомендуется для отладки).
    /// </summary>
    internal class LocalizationPolicyThrowException : ILocalizationPolicy
    {
        /// <summary>
        /// Never returns; every lookup of an unknown key throws, which stops the caller.
        /// </summary>
        public string OnKeyNotFoundHandler(string key)
        {
            throw new LocalizationKeyNotFound(key);
        }
    }
}
