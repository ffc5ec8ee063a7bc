/*
 * Describes one bundle download: the bundle, its locale-specific name and version, the URL built
 * from the manifest, the retry state and the set of items waiting on it. The manager creates one
 * per queued bundle. It uses the references to decide whether to extract assets right away, and
 * raises their callbacks when the download ends.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Login;
using UnityEngine;

namespace Assets.Views.Common.Bundles
{
	public class BundleProcessingItem
	{
		public bool Failed;
		public int Attempts;
		/// <summary>
		/// A set, so adding the same item twice keeps one reference.
		/// </summary>
		private readonly HashSet<BundleObjectItem> _references = new HashSet<BundleObjectItem>();

		public BundleProcessingItem(UnityBundleManifest manifest, UnityBundleInfo bundle, string localePrefix)
		{
			Bundle = bundle;

			FinalVersion = bundle.Version;
			FinalName = bundle.Name;
			// The locale is matched case-insensitively, falling back to the first listed locale.
			// For example, bundle "ui" v5 with locale "de" at v7, root R and suffix S gives name
			// "ui_de" and URL "R/7/ui_de.S.unity3d".
			if (!string.IsNullOrEmpty(localePrefix) && Bundle.Locales != null && Bundle.Locales.Count > 0)
			{
				int index = Bundle.Locales.FindIndex(item => string.Equals(localePrefix, item.Locale, System.StringComparison.OrdinalIgnoreCase));
				if (index == -1)
				{
					index = 0;
				}

				UnityBundleLocale locale = Bundle.Locales[index];

				FinalVersion = locale.Version;
				FinalName = string.Format("{0}_{1}", bundle.Name, locale.Locale);
			}

			string ext = manifest.UrlSuffix;
			string file = FinalName + "." + ext + ".unity3d";
			Url = manifest.UrlRoot + "/" + FinalVersion + "/" + file;
		}

		public UnityBundleInfo Bundle { get; private set; }
		public int FinalVersion { get; private set; }
		public string FinalName { get; private set; }
		public string Url { get; private set; }

		public void AddReference(BundleObjectItem item)
		{
			_references.Add(item);
		}

		public void RemoveReference(BundleObjectItem item)
		{
			_references.Remove(item);
		}

		/// <summary>
		/// Items whose subscribers have all left do not count.
		/// </summary>
		public bool GetHasActiveReferences()
		{
			foreach (BundleObjectItem item in _references)
			{
				if (item.HasSubscribers)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Each item raises its own events, and the set is then emptied, so each waiting item is
		/// notified once per download cycle.
		/// </summary>
		public void RaiseReferencesCallbacks()
		{
			foreach (BundleObjectItem item in _references)
			{
				item.RaiseEvents();
			}
			_references.Clear();
		}

		public void SetPreloadedAssetBundle(AssetBundle bundle)
		{
		}
	}
}
