/*
 * Implements ILocalizator over a key-to-string dictionary that is also handed to the global
 * Localization class. One Init overload loads a text asset from Resources/Strings and parses it
 * with ByteReader; the other takes a ready dictionary. Localize looks keys up under a lock, logs
 * misses while the app is active and defers to NotFoundPolicy for the fallback text. AppendStrings
 * merges more entries in. Localize and AppendStrings throw until an Init has run, and again after
 * Reset.
 */
using Assets.Model.Base;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using Assets.Dependencies.Logging;
using Assets.Model;

namespace Assets.Views.Base.Common
{
    public class NguiLocalizerWrapper : ILocalizator
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public CultureInfo CurrentCulture { get; set; }

        public string Locale { get; private set; }

        public bool Inited
        {
            // Needs both a locale and a dictionary, while CheckInited tests the dictionary alone.
            get { return !string.IsNullOrEmpty(Locale) && _dictionary != null; }
        }

        public ILocalizationPolicy NotFoundPolicy
        {
            get { return _policy; }
            set
            {
                // Null is rejected, so _policy, which the constructor sets to an empty-string
                // policy, never becomes null.
                if (value == null)
                    throw new ArgumentNullException("value");

                _policy = value;
            }
        }

        private ILocalizationPolicy _policy;
        private Dictionary<string, string> _dictionary;

        private readonly object _locker = new object();

        public NguiLocalizerWrapper()
        {
            _policy = new LocalizationPolicyEmptyString();
        }

        public void Reset()
        {
            Locale = null;
            _dictionary = null;
        }

        public void Init(string csvFileName = "en")
        {
            // Resources.Load is a Unity API that must run on the main thread.
            AppModel.MainThread.CheckCurrent();

            var textAsset = Resources.Load("Strings/" + csvFileName, typeof (TextAsset)) as TextAsset;
            if (textAsset == null)
            {
                throw new InvalidOperationException(string.Format("NguiLocalizerWrapper: Cannot load Text Asset with name \"{0}\". It seems that file does not exist.", csvFileName));
            }

            var reader = new ByteReader(textAsset);
            var dict = reader.ReadDictionary();
            if (dict == null)
            {
                throw new InvalidOperationException(string.Format("NguiLocalizerWrapper: Cannot load Text Asset with name \"{0}\". It seems that file has wrong format.", csvFileName));
            }

            // Locale and dictionary are replaced together under the lock, so a concurrent Localize
            // sees either the old pair or the new one.
            lock (_locker)
            {
                // The locale is the loaded asset's name, while the global Localization call below
                // is keyed by the requested file name.
                Locale = textAsset.name;
                _dictionary = dict;
            }

            global::Localization.Set(csvFileName, dict);
        }

        /// <summary>
        /// Takes strings already read elsewhere, as Init does after reading its text asset.
        /// </summary>
        public void Init(string locale, Dictionary<string, string> keyValueDict)
        {
            lock (_locker)
            {
                Locale = locale;
                _dictionary = keyValueDict;
            }

            global::Localization.Set(locale, keyValueDict);
        }

        public string Localize(string key)
        {
            CheckInited();

            lock (_locker)
            {
                string str;
                if (_dictionary.TryGetValue(key, out str))
                {
                    return str;
                }
            }

            // A miss falls through to here; the lock is already released before logging and asking
            // the policy.
            if (AppModel.IsActive)
            {
                Log.WarnFormat("Localizer: Cannot find localize key '{0}'", key);
            }
            return _policy.OnKeyNotFoundHandler(key);
        }

        public string Localize(string key, params object[] args)
        {
            try
            {
                var str = Localize(key);

                // A null or empty translation returns the policy text without formatting.
                if (string.IsNullOrEmpty(str))
                    return _policy.OnKeyNotFoundHandler(key);

                return string.Format(str, args);
            }
            catch (FormatException)
            {
                // A translation whose placeholders don't match the arguments, such as {1} with
                // only one argument, lands here and yields the policy text.
                Log.WarnFormat("Localizer: Invalid format. key: '{0}'", key);
            }
            return _policy.OnKeyNotFoundHandler(key);
        }

        public void AppendStrings(Dictionary<string, string> appendDict)
        {
            if (appendDict == null)
                throw new ArgumentNullException("appendDict");

            CheckInited();

            lock (_locker)
            {
                foreach (var pair in appendDict)
                {
                    // The indexer adds new keys and overwrites existing ones, so the appended
                    // value wins.
                    _dictionary[pair.Key] = pair.Value;
                }
            }
        }

        private void CheckInited()
        {
            if (_dictionary == null)
                throw new InvalidOperationException("Localizer is not initialized.");
        }
    }
}
