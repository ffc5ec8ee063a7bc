namespace Assets.Model.Common.Localization
{
    /// <summary>
    /// Возвращает пустую строку, если ключ не найден. 
    /// </summary>
    public class LocalizationPolicyEmptyString : ILocalizationPolicy
    {
        /// <summary>
        /// A missing key yields an empty string, so unlocalized text shows up as blank on screen.
        /// </summary>
        public string OnKeyNotFoundHandler(string key)
        {
            return string.Empty;
        }
    }
}
