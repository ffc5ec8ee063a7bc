/*
 * Declares a localizer contract. Init takes a locale and a key-to-text dictionary, and Localize
 * turns a key into a string, optionally with format arguments. A swappable NotFoundPolicy maps a
 * key to a string through OnKeyNotFoundHandler.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Assets.Model.Common.Localization
{
    public interface ILocalizationPolicy
    {
        string OnKeyNotFoundHandler(string key);
    }

    public interface ILocalizator
    {
        ILocalizationPolicy NotFoundPolicy { get; set; }
        string Locale { get; }
        void Init(string locale, Dictionary<string, string> keyValueDict);
        string Localize(string key);
        string Localize(string key, params object[] args);
        CultureInfo CurrentCulture { get; }
    }
}
