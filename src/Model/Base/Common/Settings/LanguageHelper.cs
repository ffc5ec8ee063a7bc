/*
 * Maps between locale names, alliance language values and CultureInfo objects, and tracks which
 * languages the server allows. A static table pairs each locale name with a language's integer
 * value. Lookups in either direction scan that table and fall back to default pair values when
 * nothing matches. The supported-language list is shared static state set by
 * UpdateSupportedLanguages, and until it is set no language counts as disabled. The
 * current-culture helpers read the application culture from AppModel.
 */
namespace Assets.Model.Base.Common.Settings
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Language = Assets.Model.Gameplay.Alliances.Data.AllianceLanguage;

    public static class LanguageHelper
    {
        /// <summary>
        /// Each two-letter prefix occurs in one key only, so the prefix scan in GetCultureInfo
        /// finds at most one key whatever the dictionary order. The empty-string entry maps to 0.
        /// </summary>
        private static readonly Dictionary<string, int> LocaleLanguages = new Dictionary<string, int>
        {
            { string.Empty, 0 },
            { "en-US", (int)Language.English },
            { "ru-RU", (int)Language.Russian },
            { "de-DE", (int)Language.German },
            { "fr-FR", (int)Language.French },
            { "es-ES", (int)Language.Spanish },
            { "it-IT", (int)Language.Italian },
            { "pt-PT", (int)Language.Portuguese },
            { "zh-CN", (int)Language.Chinese },
            { "ko-KR", (int)Language.Korean },
            { "ja-JP", (int)Language.Japanese },
            { "el-GR", (int)Language.Chinese2 },
            { "vi-VN", (int)Language.Japanese2 }
        };

        /// <summary>
        /// Fixed order in which GetEnabledLanguages yields languages.
        /// </summary>
        public static readonly Language[] Languages =
        {
            Language.English,
            Language.Russian,
            Language.German,
            Language.French,
            Language.Spanish,
            Language.Italian,
            Language.Portuguese,
            Language.Chinese,
            Language.Korean,
            Language.Japanese,
            Language.Chinese2,
            Language.Japanese2
        };

        private static List<int> _supportedLanguages;

        public static string InvariantLocale
        {
            get { return "en-US"; }
        }

        public static IEnumerable<Language> GetEnabledLanguages()
        {
            return Languages.Where(language => !language.IsDisabled());
        }

        public static bool IsDisabled(this Language lg)
        {
            // A null list means none has been received yet, so every language counts as enabled.
            return _supportedLanguages != null && !_supportedLanguages.Contains((int)lg);
        }

        public static string ToLocale(this Language lang)
        {
            // Returns null when no entry has that value, because FirstOrDefault then yields a
            // default pair whose key is null.
            return LocaleLanguages.FirstOrDefault(pair => pair.Value == (int)lang).Key;
        }

        public static Language GetLanguage(string locale)
        {
            // An unknown locale, including any culture name outside the table, yields the language
            // whose value is 0.
            return (Language)LocaleLanguages.FirstOrDefault(pair => pair.Key == locale).Value;
        }

        public static CultureInfo GetCultureInfo(string localeName)
        {
            if (!string.IsNullOrEmpty(localeName) && localeName.Length >= 2)
            {
                // For example, "DE-at" becomes "de", which begins only "de-DE", so a German
                // culture is returned. Names shorter than two characters, or with no matching key,
                // get en-US.
                var shortName = localeName.Substring(0, 2).ToLower();
                foreach (var key in LocaleLanguages.Keys)
                {
                    if (!string.IsNullOrEmpty(shortName) && key.StartsWith(shortName))
                    {
                        return GetInfoWithTrueFormat(key);
                    }
                }
            }

            return new CultureInfo(InvariantLocale);
        }

        public static void UpdateSupportedLanguages(List<int> supportedLanguages)
        {
            _supportedLanguages = supportedLanguages;
        }

        private static CultureInfo GetInfoWithTrueFormat(string localeName)
        {
            int index = LocaleLanguages[localeName];
            switch (index)
            {
                case (int)Language.Korean:
                    var info = new CultureInfo(localeName);
                    // The Korean culture gets custom full-date, short-time and long-time patterns;
                    // every other locale uses its culture's own formats.
                    info.DateTimeFormat.FullDateTimePattern = "yyyy'년' M'월' d'일' tt h'시' mm'분' ss'초'";
                    info.DateTimeFormat.ShortTimePattern = "h:mm tt";
                    info.DateTimeFormat.LongTimePattern = "h'시' mm'분' ss'초' tt";
                    return info;
                default:
                    return new CultureInfo(localeName);
            }
        }

        public static bool UseLeftAling()
        {
            string currentLocale = AppModel.GetCurrentCulture().Name;
            // True only when the current culture name maps to Chinese in the table, which happens
            // for zh-CN.
            switch (GetLanguage(currentLocale))
            {
                case Language.Chinese:
                    return true;
            }

            return false;
        }

        public static string GetCurrentLocaleShortName()
        {
            return AppModel.GetCurrentCulture().TwoLetterISOLanguageName;
        }
    }
}
