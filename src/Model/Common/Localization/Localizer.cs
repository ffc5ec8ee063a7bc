namespace Assets.Model.Common.Localization
{
    public static class Localizer
    {
        private static ILocalizator _localizator;

        public static ILocalizator Instance
        {
            get
            {
                return _localizator;
            }
        }

        public static void Init(ILocalizator implementation)
        {
            _localizator = implementation;
        }

        /// <summary>
        /// Returns localized text or <paramref name="key"/> if Localizator is not initialized. 
        /// </summary>
        public static string SafeLocalize(string key)
        {
            // Before Init is called, the key itself is returned, so early text shows as raw keys.
            if(_localizator != null) return _localizator.Localize(key);
            
            return key;
        }

        public static string Localize(this string key)
        {
            return _localizator.Localize(key);
        }

        public static bool IsEnglish
        {
            // False until Init is called; the match is the exact string "en", so a regional code
            // such as "en-US" does not count.
            get { return _localizator != null && _localizator.Locale == "en"; }
        }

        /// <summary>
        /// A server time (UTC) as the device shows it: the day in dayFormat, or the short date
        /// when none is given, then the time of day.
        /// </summary>
        public static string GetLocalDateTimeString(System.DateTime time, string dayFormat = null)
        {
            var local = time.ToLocalTime();
            return local.ToString(string.IsNullOrEmpty(dayFormat) ? "d" : dayFormat) + " " + local.ToString("t");
        }

        public static string GetLocalDateString(System.DateTime time)
        {
            return time.ToLocalTime().ToString("d");
        }

        public static string GetLocalTimeString(System.DateTime time)
        {
            return time.ToLocalTime().ToString("t");
        }
    }
}
