/*
 * Downloads asset bundles listed in a manifest, one at a time, on a coroutine run by the supplied
 * MonoBehaviour, and hands their assets to the per-name BundleObjectItem entries built from the
 * manifest. Requests go through GetOrWait, which returns an object already loaded or otherwise
 * subscribes the caller's callbacks, queues the owning bundle and starts the loader. The loader
 * takes the queue's tail or a cached entry, retries failures with growing delays over up to three
 * rounds, then extracts assets or keeps the raw bundle for later extraction. Finished or failed
 * bundles move to _loadedBundles, and one frame later the waiting items raise their callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Assets.Dependencies.Utility;
using Assets.Model.Common.Logging;
using Assets.Model.Gameplay.Login;
using UnityEngine;
using Assets.Dependencies.Logging;
using LogManager = Assets.Model.Common.Logging.LogManager;
using Object = UnityEngine.Object;

namespace Assets.Views.Common.Bundles
{
	public class BundleManager : IDisposable
	{
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// A bundle that is still failing after its third retry round is marked Failed. The round
		/// arithmetic is in GetProcessingItemRound.
		/// </summary>
		private const int MaxLoadAttemptsRounds = 3;
		/// <summary>
		/// This is used as seconds per previous attempt before a retry download. For example, two
		/// earlier attempts give a 6 second wait.
		/// </summary>
		private const int LoadingAttemptsBeforePostpone = 3;
		/// <summary>
		/// Static switch: while set, nothing is queued and the loader coroutine does not start.
		/// </summary>
		public static bool DisableBundlesLoad;

		private readonly MonoBehaviour _monoBehaviour;
		private readonly UnityBundleManifest _manifest;
		/// <summary>
		/// Bundle groups, as ints, that are skipped during manifest preloading but can still be
		/// loaded on request.
		/// </summary>
		private readonly List<int> _preloadDisabledGroups = new List<int>();
		/// <summary>
		/// Keyed by asset name across all bundles. The value is null for asset types with no item
		/// subclass.
		/// </summary>
		private readonly Dictionary<string, BundleObjectItem> _bundleObjectItems = new Dictionary<string, BundleObjectItem>();
		/// <summary>
		/// Pending queue; the last element has the highest priority. A retry goes to the end, and a
		/// bundle moved to the next round goes to index 0.
		/// </summary>
		private readonly List<BundleProcessingItem> _loadingBundles = new List<BundleProcessingItem>();
		/// <summary>
		/// Holds bundles that finished, including ones flagged Failed, so they are not queued
		/// again.
		/// </summary>
		private readonly List<BundleProcessingItem> _loadedBundles = new List<BundleProcessingItem>();
		/// <summary>
		/// Holds raw bundles downloaded while no caller was waiting. Their assets are extracted the
		/// first time one of them is requested.
		/// </summary>
		private readonly Dictionary<BundleProcessingItem, AssetBundle> _cachedAssetBundles = new Dictionary<BundleProcessingItem, AssetBundle>();
		private string _localePrefix;

		private bool _disposed;
		private bool _loading;
		/// <summary>
		/// Kept in a field so Dispose can stop a download that is in flight.
		/// </summary>
		private WWW _currentWWW;
		/// <summary>
		/// Set by ProgressUpdater when it disposes a WWW that reported an error before finishing.
		/// After the wait, the loader reads and clears it.
		/// </summary>
		private string _errorForDisposedWWW;
		/// <summary>
		/// The bundle being downloaded right now. It is out of _loadingBundles while this is set.
		/// </summary>
		private BundleProcessingItem _processing;

		public BundleManager(MonoBehaviour monoBehaviour, UnityBundleManifest manifest, CultureInfo cultureInfo, IEnumerable<int> preloadDisabledGroups = null)
		{
			_monoBehaviour = monoBehaviour;
			_manifest = manifest;

			// With no manifest, the cache stays empty and every GetOrWait call logs an error and
			// returns null.
			if (_manifest == null)
			{
				Log.Warn("[BM]: Bundle Manifest: <none>");
				return;
			}

			CreateBundlesCache();
			Log.InfoFormat("[BM]: Bundle Manifest: root '{0}', suffix '{1}'", _manifest.UrlRoot, _manifest.UrlSuffix);

			if (_manifest.Bundles == null || _manifest.Bundles.Count <= 0)
			{
				Log.InfoFormat("[BM]: Bundles to load: <none>");
				return;
			}

			Log.InfoFormat("[BM]: BundleManager: Total bundles = {0}, bundles to preload = {1}", _manifest.Bundles.Count, _manifest.BundleNamesToPreload != null ? _manifest.BundleNamesToPreload.Length : 0);

			if (preloadDisabledGroups != null)
			{
				_preloadDisabledGroups.AddRange(preloadDisabledGroups);
			}

			// The culture must be set before preloading, because localized bundles are only queued
			// when a locale prefix exists.
			UpdateCulture(cultureInfo);
			PreloadManifestBundles();
		}

		public string CurrentLoadingBundle { get; private set; }
		public int CurrentProgress { get; private set; }

		/// <summary>
		/// Changing the culture only affects bundles queued afterwards. Queued or loaded items keep
		/// the locale chosen when they were created.
		/// </summary>
		public void UpdateSettings(CultureInfo cultureInfo)
		{
			UpdateCulture(cultureInfo);
			PreloadManifestBundles();
		}

		private void UpdateCulture(CultureInfo cultureInfo)
		{
			if (cultureInfo == null)
			{
				_localePrefix = null;
				return;
			}

			// Keeps the language part of the culture name, so "en-US" gives "en". A name with no
			// hyphen is kept whole.
			string[] splits = cultureInfo.Name.Split('-');
			_localePrefix = (splits.Length > 0) ? splits[0] : null;
		}

		private void CreateBundlesCache()
		{
			_bundleObjectItems.Clear();

			if (_manifest.Bundles == null)
			{
				Log.Warn("[BM]: Failed to create BundlesCache! No bundles in manifest found!");
				return;
			}

			foreach (UnityBundleInfo bundle in _manifest.Bundles)
			{
				if (bundle.Assets == null)
				{
					continue;
				}

				foreach (BundleAssetInfo asset in bundle.Assets)
				{
					// The first asset with a given name wins. Later duplicates, even in other
					// bundles, are logged and never loaded through this cache.
					if (_bundleObjectItems.ContainsKey(asset.Name))
					{
						Log.ErrorFormat("[BM]: Manifest already contains object with same name [BundleName: {0}, ObjectName: {1}, ObjectType: {2}]", bundle.Name, asset.Name, asset.Type);
						continue;
					}

					_bundleObjectItems.Add(asset.Name, BundleObjectItem.CreateBundleObjectItem(bundle, asset));
				}
			}
		}

		#region IDisposable

		public void Dispose()
		{
			if (_disposed)
			{
				return;
			}

			// This uses Unity's object bool check, so a destroyed MonoBehaviour is skipped.
			if (_monoBehaviour)
			{
				_monoBehaviour.StopAllCoroutines();
			}

			if (_currentWWW != null)
			{
				_currentWWW.Dispose();
			}

			foreach (BundleObjectItem item in _bundleObjectItems.Values)
			{
				if (item != null)
				{
					item.UnloadObject();
				}
			}

			_bundleObjectItems.Clear();

			foreach (AssetBundle assetBundle in _cachedAssetBundles.Values)
			{
				if (assetBundle)
				{
					// Unload(true) also destroys any objects already loaded from these raw
					// bundles.
					assetBundle.Unload(true);
				}
			}

			_cachedAssetBundles.Clear();

			_disposed = true;
		}

		#endregion

		public bool CanGetBundleForGameObject(string name)
		{
			return CanGetBundleForAsset(name, UnityBundleAssetTypes.GameObject);
		}

		public bool CanGetBundleForTexture2D(string name)
		{
			return CanGetBundleForAsset(name, UnityBundleAssetTypes.Texture2D);
		}

		public GameObject GetGameObject(string name)
		{
			return GetLoadedObject<GameObject>(name, UnityBundleAssetTypes.GameObject);
		}

		public GameObject GetOrWaitGameObject(string name, bool rise = false, Action<GameObject> onLoaded = null, Action<string> onError = null)
		{
			return this.GetOrWait<GameObject>(name, UnityBundleAssetTypes.GameObject, rise, onLoaded, onError);
		}

		public Texture GetTexture(string name)
		{
			return GetLoadedObject<Texture>(name, UnityBundleAssetTypes.Texture2D);
		}

		public Texture GetOrWaitTexture(string name, bool rise = false, Action<Texture> onLoaded = null, Action<string> onError = null)
		{
			return this.GetOrWait<Texture>(name, UnityBundleAssetTypes.Texture2D, rise, onLoaded, onError);
		}

		/// <summary>
		/// Returns the object when it is already available. Otherwise it returns null and delivers
		/// the result later through onLoaded or onError. rise moves an already-queued bundle to the
		/// front of the download order.
		/// </summary>
		private T GetOrWait<T>(string name, UnityBundleAssetTypes type, bool rise, Action<T> onLoaded, Action<string> onError) where T : Object
		{
			if (_manifest == null)
			{
				Log.ErrorFormat("[BM]: Object cannot be loaded because manifest has not been set yet.\nObject name: '{0}'", name);
				return null;
			}

			BundleObjectItem<T> bundleItem = GetBundleItem<T>(name, type);
			if (bundleItem == null)
			{
				Log.ErrorFormat("[BM]: Can't resolve bundle by object name.\nObject name: '{0}'", name);
				return null;
			}

			// This can extract the asset straight from a raw bundle cached earlier, with no new
			// download.
			T loadedObject = GetLoadedObject(bundleItem);
			if (loadedObject)
			{
				return loadedObject;
			}

			// The bundle ran out of retry rounds, so onError is called synchronously and nothing
			// is queued.
			BundleProcessingItem loadedProcessing = _loadedBundles.Find(p => p.Bundle == bundleItem.Bundle);
			if (loadedProcessing != null && loadedProcessing.Failed)
			{
				Log.Warn("[BM]: Couldn't load object for " + name);

				if (onError != null)
				{
					onError(name);
				}
				return null;
			}

			if (onLoaded != null)
			{
				bundleItem.OnLoaded += onLoaded;
			}

			if (onError != null)
			{
				bundleItem.OnError += onError;
			}

			BundleProcessingItem processing;
			// Returns false when the bundle is already in _loadedBundles without this asset ready,
			// when loading is disabled, or when a localized bundle has no locale prefix. In those
			// cases the callbacks stay subscribed but nothing will raise them.
			if (TryEnqueueBundleLoading(bundleItem.Bundle, rise, out processing))
			{
				// The reference tells the loader that someone waits on this bundle, so its assets
				// are extracted right after download instead of being cached raw.
				processing.AddReference(bundleItem);

				StartBundleLoading();
			}
			else
			{
				Log.ErrorFormat("[BM]: Failed to enqueue bundle: {0}", bundleItem.Bundle);
			}
			return null;
		}

		private bool CanGetBundleForAsset(string name, UnityBundleAssetTypes type)
		{
			BundleObjectItem item;
			if (!_bundleObjectItems.TryGetValue(name, out item))
			{
				return false;
			}

			return item != null && item.Type == type;
		}

		private T GetLoadedObject<T>(string name, UnityBundleAssetTypes type) where T : Object
		{
			BundleObjectItem<T> bundleItem = GetBundleItem<T>(name, type);
			return GetLoadedObject(bundleItem);
		}

		/// <summary>
		/// Extracting from a cached raw bundle loads every GameObject and Texture in it into the
		/// matching items at once. The bundle is then unloaded, keeping the objects, and dropped
		/// from the cache, so later calls return LoadedObject directly.
		/// </summary>
		private T GetLoadedObject<T>(BundleObjectItem<T> item) where T : Object
		{
			if (item == null)
			{
				return null;
			}

			if (item.LoadedObject)
			{
				return item.LoadedObject;
			}

			BundleProcessingItem processing = _loadedBundles.Find(p => p.Bundle == item.Bundle);
			if (processing == null)
			{
				return null;
			}

			AssetBundle assetBundle;
			if (!_cachedAssetBundles.TryGetValue(processing, out assetBundle) || !assetBundle)
			{
				return null;
			}

			LoadAllObjects<GameObject>(assetBundle, UnityBundleAssetTypes.GameObject);
			LoadAllObjects<Texture>(assetBundle, UnityBundleAssetTypes.Texture2D);

			assetBundle.Unload(false);
			_cachedAssetBundles.Remove(processing);

			return item.LoadedObject;
		}

		private BundleObjectItem<T> GetBundleItem<T>(string name, UnityBundleAssetTypes type) where T : Object
		{
			BundleObjectItem item;
			if (!_bundleObjectItems.TryGetValue(name, out item))
			{
				return null;
			}

			// A name registered as one asset type, requested as another, yields null rather than a
			// cast failure.
			if (item.Type != type)
			{
				return null;
			}

			return item as BundleObjectItem<T>;
		}

		/// <summary>
		/// If every subscriber leaves before the bundle finishes downloading, the loader sees no
		/// active references and caches the raw bundle instead of extracting it.
		/// </summary>
		public void UnsubscribeLoadingGameObject(string name, Action<GameObject> onLoaded, Action<string> onError = null)
		{
			BundleObjectItem<GameObject> item = GetBundleItem<GameObject>(name, UnityBundleAssetTypes.GameObject);
			if (item == null)
			{
				return;
			}

			if (onLoaded != null)
			{
				item.OnLoaded -= onLoaded;
			}

			if (onError != null)
			{
				item.OnError -= onError;
			}
		}

		public void UnsubscribeLoadingTexture(string name, Action<Texture> onLoaded, Action<string> onError = null)
		{
			BundleObjectItem<Texture> item = GetBundleItem<Texture>(name, UnityBundleAssetTypes.Texture2D);
			if (item == null)
			{
				return;
			}

			if (onLoaded != null)
			{
				item.OnLoaded -= onLoaded;
			}

			if (onError != null)
			{
				item.OnError -= onError;
			}
		}

		#region Preload

		private void PreloadManifestBundles()
		{
			if (DisableBundlesLoad)
			{
				return;
			}

			if (_manifest == null || _manifest.Bundles == null)
			{
				return;
			}

			if (_manifest.BundleNamesToPreload == null || _manifest.BundleNamesToPreload.Length == 0)
			{
				return;
			}

			bool bundlesAdded = false;
			// Walking the list backwards and appending makes the first listed name the queue tail,
			// so it downloads first unless a cached bundle is waiting.
			for (int i = _manifest.BundleNamesToPreload.Length - 1; i >= 0; --i)
			{
				string bundleName = _manifest.BundleNamesToPreload[i];
				UnityBundleInfo bundle = this._manifest.Bundles.Find(b => b.Name == bundleName);
				if (bundle == null)
				{
					Log.WarnFormat("[BM]: Bundle name '{0}' which is scheduled to preload is not found in bundles list", bundleName);
					continue;
				}

				if (_preloadDisabledGroups.Contains((int) bundle.Group))
				{
					continue;
				}

				BundleProcessingItem processing;
				if (TryEnqueueBundleLoading(bundle, false, out processing))
				{
					bundlesAdded = true;
				}
			}

			if (bundlesAdded)
			{
				StartBundleLoading();
			}
		}

		private bool TryEnqueueBundleLoading(UnityBundleInfo bundle, bool risePriority, out BundleProcessingItem processing)
		{
			processing = null;
			if (DisableBundlesLoad)
			{
				return false;
			}

			// A request for the bundle being downloaded joins it, so the caller's reference is
			// honoured when it completes.
			if (_processing != null && _processing.Bundle == bundle)
			{
				processing = _processing;
				return true;
			}

			processing = _loadedBundles.Find(i => i.Bundle == bundle);
			if (processing != null)
			{
				return false;
			}

			int index = _loadingBundles.FindIndex(i => i.Bundle == bundle);
			if (index != -1)
			{
				processing = _loadingBundles[index];

				// Moving the item to the end makes it next in line. It is already there when it is
				// the last element, so nothing changes.
				if (index != _loadingBundles.Count - 1 && risePriority)
				{
					_loadingBundles.RemoveAt(index);
					_loadingBundles.Add(processing);
				}

				return true;
			}

			if (bundle.IsLocalized && string.IsNullOrEmpty(_localePrefix))
			{
				return false;
			}

			processing = new BundleProcessingItem(_manifest, bundle, _localePrefix);
			_loadingBundles.Add(processing);

			return true;
		}

		private void StartBundleLoading()
		{
			if (DisableBundlesLoad)
			{
				return;
			}

			// Only one loader coroutine runs at a time. Requests made while it runs just extend
			// the queue it drains.
			if (_loading)
			{
				return;
			}

			_loading = true;
			_monoBehaviour.StartCoroutine(ProcessBundleLoading());
		}

		private IEnumerator ProcessBundleLoading()
		{
			while (_loadingBundles.Count > 0)
			{
				if (_disposed)
				{
					yield break;
				}

				Stopwatch stopWatch = Stopwatch.StartNew();

				// A bundle already in Unity's cache at the needed version is taken first, picking
				// the latest such entry. Otherwise the tail, the highest priority, is taken.
				int index = _loadingBundles.FindLastIndex(i => Caching.IsVersionCached(i.Url, i.FinalVersion));
				if (index < 0)
				{
					index = _loadingBundles.Count - 1;
				}

				_processing = _loadingBundles[index];
				_loadingBundles.RemoveAt(index);

				CurrentLoadingBundle = _processing.Url;

				if (_processing.Attempts > 0)
				{
					yield return new WaitForSeconds(LoadingAttemptsBeforePostpone * _processing.Attempts);
				}

				_errorForDisposedWWW = null;
				_currentWWW = WWW.LoadFromCacheOrDownload(_processing.Url, _processing.FinalVersion);

				// Progress runs on a separate coroutine because yielding on the WWW blocks this
				// one until the download is done.
				IEnumerator progressUpdater = ProgressUpdater(_currentWWW);
				_monoBehaviour.StartCoroutine(progressUpdater);
				yield return _currentWWW;
				_monoBehaviour.StopCoroutine(progressUpdater);

				string errorForDisposed = _errorForDisposedWWW;
				_errorForDisposedWWW = null;
				// A WWW disposed by ProgressUpdater may not report an error itself, so the saved
				// message is checked too.
				if (!string.IsNullOrEmpty(errorForDisposed) || !string.IsNullOrEmpty(_currentWWW.error))
				{
					ProcessError(_currentWWW, errorForDisposed);
				}
				else
				{
					AssetBundle assetBundle = _currentWWW.assetBundle;
					// No referenced item has subscribers, so the raw bundle is kept and assets are
					// extracted later, on demand, by GetLoadedObject.
					if (!_processing.GetHasActiveReferences())
					{
						Log.InfoFormat("[BM]: Caching Bundle '{0}' (v{1}) was cancelled. Loading time {2} ms,  {3}", _processing.FinalName, _processing.FinalVersion, stopWatch.ElapsedMilliseconds, _processing.Url);
						_cachedAssetBundles[_processing] = assetBundle;
					}
					else
					{
						int count = 0;
						foreach (BundleAssetInfo asset in _processing.Bundle.Assets)
						{
							BundleObjectItem bundleItem;
							if (!_bundleObjectItems.TryGetValue(asset.Name, out bundleItem) || bundleItem == null)
							{
								continue;
							}

							Type type = BundleAssetTypesHelper.ToType(asset.Type);
							// Assets are loaded one at a time, yielding on each request. Only
							// names present in the cache with a supported item are counted.
							AssetBundleRequest request = assetBundle.LoadAsync(asset.Name, type);
							yield return request;
							count++;

							Object loadedObj = request.asset;
							if (!loadedObj)
							{
								Log.ErrorFormat("[BM]: Failed to load asset '{0}' in bundle '{1}' (v{2}) for type '{3}'", asset.Name, _processing.Bundle.Name, _processing.Bundle.Version, type);
								continue;
							}

							bundleItem.SetLoadedAsset(request.asset);
						}

						// Unload(false) frees the bundle data but keeps the objects just handed to
						// the items.
						assetBundle.Unload(false);
						Log.InfoFormat("[BM]: Bundle '{0}' (v{1}) loaded: {2} ms, {3} objects, {4}", _processing.FinalName, _processing.FinalVersion, stopWatch.ElapsedMilliseconds, count, _processing.Url);
					}

					_loadingBundles.Remove(_processing);
					_loadedBundles.Add(_processing);
				}

				CurrentLoadingBundle = null;

				_currentWWW.Dispose();
				_currentWWW = null;

				// Callbacks are deferred by one frame. _processing is cleared before they run, so
				// a callback requesting bundles does not attach to this finished one.
				yield return null;

				BundleProcessingItem processed = _processing;
				_processing = null;
				processed.RaiseReferencesCallbacks();
			}

			_loading = false;
		}

		/// <summary>
		/// Attempts grows before the round checks. The resulting sequence is: failure 1 moves to
		/// round 2 at the lowest priority, failure 2 retries at once, failure 3 moves to round 3 at
		/// the lowest priority, failures 4 and 5 retry, and failure 6 marks the bundle Failed.
		/// </summary>
		private void ProcessError(WWW www, string errorMessage = null)
		{
			_processing.Attempts++;

			// A message from ProgressUpdater takes precedence over the WWW's own error text.
			string error = string.IsNullOrEmpty(errorMessage) ? www.error : errorMessage;

			if (CanRetryProcessingItem(_processing))
			{
				Log.WarnFormat("[BM]: Bundle '{0}' (v{1}, {2}) failed to be loaded. Start attempt #{3}.\n{4}.", _processing.FinalName, _processing.FinalVersion, _processing.Url, _processing.Attempts + 1, error);

				_loadingBundles.Add(_processing);
			}
			else if (CanAddToNextRoundProcessingItem(_processing))
			{
				Log.ErrorFormat("[BM]: Bundle '{0}' (v{1}, {2}) failed to be loaded. Set lowest priority.\n{3}", _processing.FinalName, _processing.FinalVersion, _processing.Url, error);

				_loadingBundles.Insert(0, _processing);
			}
			else
			{
				Log.WarnFormat("[BM]: Bundle '{0}' (v{1}, {2}) failed to be loaded with {3} attempts. Set flag to Failed. {4}", _processing.FinalName, _processing.FinalVersion, _processing.Url, _processing.Attempts, error);

				_processing.Failed = true;
				_loadedBundles.Add(_processing);

				// Flags every item of the bundle, so the later RaiseReferencesCallbacks pass
				// delivers onError to the waiting callers.
				MarkAsError(_processing.Bundle);
			}
		}

		private IEnumerator ProgressUpdater(WWW www)
		{
			while (!www.isDone)
			{
				CurrentProgress = (int) (www.progress * 100);

				string error = www.error;
				if (!string.IsNullOrEmpty(error))
				{
					// The WWW is disposed here, and the loader's yield on it then ends. The saved
					// error tells the loader the download failed.
					_errorForDisposedWWW = error;
					www.Dispose();
					yield break;
				}

				yield return null;
			}
		}

		#endregion

		/// <summary>
		/// Objects are matched to items by object name. The count returned excludes objects with no
		/// item of that type.
		/// </summary>
		private int LoadAllObjects<T>(AssetBundle assetBundle, UnityBundleAssetTypes type) where T : Object
		{
			Object[] objects = assetBundle.LoadAll(typeof(T));

			int count = objects.Length;
			foreach (Object obj in objects)
			{
				T concreteObj = (T) obj;

				BundleObjectItem<T> bundleItem = GetBundleItem<T>(concreteObj.name, type);
				if (bundleItem == null)
				{
					--count;
					continue;
				}

				bundleItem.LoadedObject = concreteObj;
			}
			return count;
		}

		private void MarkAsError(UnityBundleInfo bundle)
		{
			foreach (BundleObjectItem item in _bundleObjectItems.Values.Where(i => i != null && i.Bundle == bundle))
			{
				item.IsError = true;
			}
		}

		private bool CanRetryProcessingItem(BundleProcessingItem item)
		{
			return GetProcessingItemRound(item.Attempts) == GetProcessingItemRound(item.Attempts + 1);
		}

		private bool CanAddToNextRoundProcessingItem(BundleProcessingItem item)
		{
			return GetProcessingItemRound(item.Attempts) < MaxLoadAttemptsRounds;
		}

		/// <summary>
		/// Maps a cumulative attempt count to a round, where round k holds k attempts. 0 gives 0, 1
		/// gives 1, 2–3 give 2, 4–6 give 3 and 7–10 give 4.
		/// </summary>
		private int GetProcessingItemRound(int totalAttempts)
		{
			int round = 1;
			int nextRoundAttemptCount = round;

			while (totalAttempts > 0)
			{
				totalAttempts -= nextRoundAttemptCount;
				nextRoundAttemptCount = ++round;
			}

			return --round;
		}
	}
}
