/*
 * Backs the app's localizer with a key-to-text dictionary and hands the same data to the global
 * Localization class. Init runs on the main thread and either loads a CSV text asset from
 * Resources/Strings or takes a ready dictionary. Localize then looks keys up under a lock. It
 * falls back to the NotFoundPolicy when a key is missing or formatting fails. Reset clears the
 * data, after which Localize throws until Init runs again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Logging;
using UnityEngine;
using Assets.Dependencies.Logging;

namespace Assets.ViewModel.Common.Localization
{
	public class NguiLocalizerWrapper : ILocalizator
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private ILocalizationPolicy _policy;
		private Dictionary<string, string> _dictionary;
		private readonly object _locker = new object();

		public NguiLocalizerWrapper()
		{
			_policy = new LocalizationPolicyEmptyString();
		}

		#region Implementation of ILocalizator

		public CultureInfo CurrentCulture { get; set; }

		public string Locale { get; private set; }

		public bool Inited
		{
			get
			{
				// Stricter than CheckInited, which only tests the dictionary.
				return !string.IsNullOrEmpty(Locale) && _dictionary != null;
			}
		}

		public ILocalizationPolicy NotFoundPolicy
		{
			get
			{
				return _policy;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				_policy = value;
			}
		}

		public void Reset()
		{
			Locale = null;
			_dictionary = null;
		}

		public void Init(string csvFileName = "en")
		{
			AppModel.MainThread.CheckCurrent();

			// With the default argument this loads the asset at Strings/en.
			var languageFile = Resources.Load("Strings/" + csvFileName, typeof(TextAsset)) as TextAsset;

			if (languageFile == null)
				throw new InvalidOperationException(string.Format("NguiLocalizerWrapper: Cannot load Text Asset with name \"{0}\". It seems that file does not exist.", csvFileName));

			var byteReader = new ByteReader(languageFile); 
			var dictionary = byteReader.ReadDictionary();

			if (dictionary == null)
				throw new InvalidOperationException(string.Format("NguiLocalizerWrapper: Cannot load Text Asset with name \"{0}\". It seems that file has wrong format.", csvFileName));

			lock (_locker)
			{
				// Locale becomes the loaded asset's name, not csvFileName, and is set together
				// with the dictionary under the lock that Localize uses.
				Locale = languageFile.name;
				_dictionary = dictionary;
			}

			global::Localization.Set(csvFileName, dictionary);
		}

		public void Init(string locale, Dictionary<string, string> keyValueDict)
		{
			AppModel.MainThread.CheckCurrent();

			if (string.IsNullOrEmpty(locale)) throw new ArgumentNullException("locale");
			if (keyValueDict == null) throw new ArgumentNullException("keyValueDict");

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

			string result;
			lock (_locker)
			{
				if (_dictionary.TryGetValue(key, out result))
					return result;
			}

			// The missing-key warning is logged only while the model is active.
			if (AppModel.IsActive)
				Log.WarnFormat("Localizer: Cannot find localize key '{0}'", key);

			return _policy.OnKeyNotFoundHandler(key);
		}

		public string Localize(string key, params object[] args)
		{
			try
			{
				string mask = Localize(key);
				// An empty lookup result goes to the policy instead of being formatted. A mask
				// whose placeholders exceed args throws FormatException, which is logged, and the
				// key is then also passed to the policy.
				return string.IsNullOrEmpty(mask) ? _policy.OnKeyNotFoundHandler(key) : string.Format(mask, args);
			}
			catch (FormatException)
			{
				Log.WarnFormat("Localizer: Invalid format. key: '{0}'", key);
			}

			return _policy.OnKeyNotFoundHandler(key);
		}

		public void AppendStrings(Dictionary<string, string> appendDict)
		{
			if (appendDict == null) throw new ArgumentNullException("appendDict");

			CheckInited();

			lock (_locker)
			{
				// Existing keys are overwritten and new ones added, in the dictionary that the
				// last Init stored.
				foreach (KeyValuePair<string, string> localizationNode in appendDict)
					_dictionary[localizationNode.Key] = localizationNode.Value;
			}
		}

		#endregion

		private void CheckInited()
		{
			if (_dictionary == null)
				throw new InvalidOperationException("Localizer is not initialized.");
		}
	}
}
