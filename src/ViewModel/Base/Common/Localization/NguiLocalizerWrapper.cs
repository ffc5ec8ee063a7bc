/*
 * Holds one locale's key-to-string table. The table comes either from a CSV TextAsset under
 * Resources/Strings or from a dictionary the caller supplies. Each Init overload runs on the main
 * thread, swaps Locale and the table together under a lock, and then hands the same table to the
 * global NGUI Localization. Localize and AppendStrings throw InvalidOperationException until an
 * Init has run; Reset returns the wrapper to that state. Missing keys and bad format strings go to
 * NotFoundPolicy, which can be replaced but never set to null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;

using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;

namespace Assets.ViewModel.Base.Common.Localization
{
    public class NguiLocalizerWrapper : ILocalizator
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ILocalizationPolicy _policy;
        private Dictionary<string, string> _dictionary;
        private readonly object _locker = new object();

        public NguiLocalizerWrapper()
        {
            // Until a different policy is assigned, misses are answered by
            // LocalizationPolicyEmptyString.
            _policy = new LocalizationPolicyEmptyString();
        }

        public CultureInfo CurrentCulture { get; set; }

        public string Locale { get; private set; }


        public bool Inited
        {
            // This needs both a locale and a table, while CheckInited only tests the table.
            get { return !string.IsNullOrEmpty(Locale) && _dictionary != null; }
        }

        public ILocalizationPolicy NotFoundPolicy
        {
            get { return _policy; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                _policy = value;
            }
        }

        public void Reset()
        {
            // These are cleared without taking the lock.
            Locale = null;
            _dictionary = null;
        }

        public void Init(string csvFileName = "en")
        {
            // Resources.Load is a Unity API, so a call from another thread fails here first.
            AppModel.MainThread.CheckCurrent();

            var textAsset = Resources.Load("Strings/" + csvFileName, typeof(TextAsset)) as TextAsset;
            if (textAsset == null)
            {
                throw new InvalidOperationException(string.Format("NguiLocalizerWrapper: Cannot load Text Asset with name \"{0}\". It seems that file does not exist.", csvFileName));
            }

            var byteReader = new ByteReader(textAsset);
            var dict = byteReader.ReadDictionary();
            if (dict == null)
            {
                throw new InvalidOperationException(string.Format("NguiLocalizerWrapper: Cannot load Text Asset with name \"{0}\". It seems that file has wrong format.", csvFileName));
            }

            lock (_locker)
            {
                // Locale takes the asset's own name, while the global Localization below is keyed
                // by csvFileName.
                Locale = textAsset.name;
                _dictionary = dict;
            }

            global::Localization.Set(csvFileName, dict);
        }

        public void Init(string locale, Dictionary<string, string> keyValueDict)
        {
            AppModel.MainThread.CheckCurrent();

            if (string.IsNullOrEmpty(locale))
            {
                throw new ArgumentNullException("locale");
            }
            if (keyValueDict == null)
            {
                throw new ArgumentNullException("keyValueDict");
            }

            lock (_locker)
            {
                Locale = locale;
                _dictionary = keyValueDict;
            }

            global::Localization.Set(Locale, _dictionary);
        }

        public string Localize(string key)
        {
            CheckInited();

            lock (_locker)
            {
                string value;
                // The read is locked because AppendStrings may write to the same table.
                if (_dictionary.TryGetValue(key, out value))
                {
                    return value;
                }
            }

            // The miss is logged only while the app model is active, but the policy answer is
            // returned either way.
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
                var value = Localize(key);
                // An empty value counts as missing. A value like "{1}" with only one argument
                // throws FormatException, which is logged and answered by the policy.
                return string.IsNullOrEmpty(value) ? _policy.OnKeyNotFoundHandler(key) : string.Format(value, args);
            }
            catch (FormatException)
            {
                Log.WarnFormat("Localizer: Invalid format. key: '{0}'", key);
            }

            return _policy.OnKeyNotFoundHandler(key);
        }

        public void AppendStrings(Dictionary<string, string> appendDict)
        {
            if (appendDict == null)
            {
                throw new ArgumentNullException("appendDict");
            }

            CheckInited();

            lock (_locker)
            {
                foreach (var pair in appendDict)
                {
                    // An existing key is overwritten, so appending {"a","x"} replaces any earlier
                    // "a".
                    _dictionary[pair.Key] = pair.Value;
                }
            }
        }
        
        private void CheckInited()
        {
            if (_dictionary == null)
            {
                throw new InvalidOperationException("Localizer is not initialized.");
            }
        }
    }
}
