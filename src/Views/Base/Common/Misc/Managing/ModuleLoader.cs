/*
 * Instantiates one module GameObject from a template at a chosen moment: Awake, OnEnable, after a
 * delay, the first fixed update, or on demand. The module is attached as a child, as a sibling, or
 * at the root. The template comes from three places: it is assigned directly, loaded by name from
 * Resources through a static cache, or fetched from AppView.Bundles. A bundle fetch may wait on a
 * callback, and the pending name is kept in _waitingBundleObject. OnEnable and OnDisable show,
 * hide or destroy the instance according to UnloadType, and pause or resume a pending bundle wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Model.Common.Logging;
using Assets.Views.Common.Utils;
using UnityEngine;
using Assets.Dependencies.Logging;

namespace Assets.Views.Base.Common.Misc.Managing
{
	public class ModuleLoader : MonoBehaviour
	{
		public enum LoadTypes
		{
			OnAwake,
			OnEnable,
			Delayed,
			OnDemand,
			OnFirstFixedUpdate
		}

		public enum UnloadTypes
		{
			Never,
			DisableOnly,
			DestroyOnDisable
		}

		public enum AddModuleTypes
		{
			AsChild,
			NearSelf,
			AsRoot,
		}

		public enum LoadSources
		{
			LocalPrefab,
			RemoteBundle,
			LocalResource,
		}
		
		public LoadTypes LoadType;
		public UnloadTypes UnloadType;
		public AddModuleTypes AddModuleType;
		public LoadSources LoadSource;
		public GameObject ModuleTemplate;
		public float DelaySeconds;
		/// <summary>
		/// Serves as the Resources path for LocalResource and as the bundle object name for
		/// RemoteBundle.
		/// </summary>
		public string BundleObjectName;
		public bool RiseLoadPriority;
		/// <summary>
		/// Destroys Stub after loading. This is refused when Stub is this loader's own GameObject
		/// and the module is its child.
		/// </summary>
		public bool DestroyStubAfterLoad;
		public GameObject Stub;
		/// <summary>
		/// When true, the module takes the layer of the object it is attached to: this loader for
		/// AsChild, the parent for NearSelf.
		/// </summary>
		public bool SetLoaderLayer = true;
		
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Static, so a Resources prefab loaded by one loader is reused by every loader with the
		/// same BundleObjectName.
		/// </summary>
		private static readonly Dictionary<string, GameObject> CachedLocalPrefabs = new Dictionary<string, GameObject>();
		
		/// <summary>
		/// A non-empty value means a bundle callback is registered, and this is what IsLoading
		/// reports.
		/// </summary>
		private string _waitingBundleObject;
		public event Action ModuleLoaded;
		
		public GameObject Instance { get; private set; }
		
		public bool IsLoading
		{
			get
			{
				return !string.IsNullOrEmpty(_waitingBundleObject);
			}
		}
		
		/// <summary>
		/// Acts only when LoadType is OnDemand. It drops the current instance (destroying it by
		/// default) and loads again, so setting a new BundleObjectName first swaps the module.
		/// </summary>
		public void LoadOnDemand(bool destroyInstance = true)
		{
			if (LoadType == LoadTypes.OnDemand)
			{
				Unload(destroyInstance);
				Load();
			}
		}

		/// <summary>
		/// останавливает загрузку бандл объекта и обнуляет указанный шаблон
		/// </summary>
		public void StopLoadOnDemand()
		{
			if (LoadType != LoadTypes.OnDemand)
			{
				return;
			}

			// With the template cleared, a RemoteBundle source fetches the object anew on the next
			// Load.
			ModuleTemplate = null;
			StopWaitForLoad();

			_waitingBundleObject = null;
		}

		protected void Awake()
		{
			if (LoadSource == LoadSources.RemoteBundle && ModuleTemplate != null)
			{
				Log.Error("Module Loader wrong configuration: Remote bundle source with predefined ModuleTemplate");
			}

			if (LoadType == LoadTypes.OnAwake)
			{
				Load();
			}
		}

		/// <summary>
		/// Delayed waits DelaySeconds and OnFirstFixedUpdate waits one fixed update before loading.
		/// Other load types do nothing here.
		/// </summary>
		protected IEnumerator Start()
		{
			switch (LoadType)
			{
				case LoadTypes.Delayed:
					yield return new WaitForSeconds(DelaySeconds);
					Load();
					break;
				case LoadTypes.OnFirstFixedUpdate:
					yield return new WaitForFixedUpdate();
					Load();
					break;
			}
		}

		protected void OnEnable()
		{
			if (LoadType == LoadTypes.OnEnable)
			{
				Load();
			}
			if (Instance && UnloadType == UnloadTypes.DisableOnly)
			{
				Instance.SetActive(true);
			}
			// Re-requests a bundle wait that OnDisable cancelled.
			TryResumeDownLoad();
		}

		protected void OnDisable()
		{
			if (Instance)
			{
				if (UnloadType == UnloadTypes.DisableOnly)
				{
					Instance.SetActive(false);
				}
				else if (UnloadType == UnloadTypes.DestroyOnDisable)
				{
					Unload(true);
				}
			}
			else
			{
				// With no instance yet, the pending callback is dropped. The name is kept unless
				// the type is DestroyOnDisable, so OnEnable can resume the wait.
				StopWaitForLoad();
				if (UnloadType == UnloadTypes.DestroyOnDisable)
				{
					_waitingBundleObject = null;
				}
			}
		}
		
		protected virtual void OnModuleLoaded()
		{
		}
		
		protected virtual void Load()
		{
			if (LoadSource == LoadSources.LocalResource)
			{
				GameObject cachedPrefab;
				// A cached prefab that was destroyed reads as null and is loaded again. If
				// Resources has nothing under the name, Load returns without a module and without
				// logging.
				if (!CachedLocalPrefabs.TryGetValue(BundleObjectName, out cachedPrefab) || cachedPrefab == null)
				{
					ModuleTemplate = Resources.Load<GameObject>(BundleObjectName);
					if (ModuleTemplate != null)
					{
						CachedLocalPrefabs[BundleObjectName] = ModuleTemplate;
					}
					else
					{
						return;
					}
				}
				else
				{
					ModuleTemplate = cachedPrefab;
				}
			}
			
			// Local sources instantiate at once. RemoteBundle goes to the bundle system only when
			// no template is set yet.
			if (LoadSource != LoadSources.RemoteBundle || ModuleTemplate)
			{
				AddModule();
			}
			else
			{
				TryLoadBundle();
			}
		}
		
		private void AddModule()
		{
			if (!ModuleTemplate)
			{
				Log.Error("ModuleLoader fail: 'Module' is null @" + gameObject.name, null, this);
				return;
			}
			// One instance per loader: the call is ignored while Instance is alive.
			if (Instance)
			{
				return;
			}

			var newObject = Instantiate(ModuleTemplate) as GameObject;
			if (!newObject)
			{
				Log.Error("ModuleLoader fail: Couldn't instantiate module @" + gameObject.name, null, this);
				return;
			}

			// The template's local pose is saved before reparenting and reapplied afterwards, so
			// the module keeps it relative to its new parent.
			var localPosition = newObject.transform.localPosition;
			var localRotation = newObject.transform.localEulerAngles;
			var localScale = newObject.transform.localScale;

			switch (AddModuleType)
			{
				case AddModuleTypes.NearSelf:
					newObject.transform.parent = transform.parent;
					if (SetLoaderLayer && transform.parent)
					{
						// NearSelf copies the parent's layer; a loader at the scene root has no
						// parent, so no layer is copied.
						newObject.gameObject.SetLayer(transform.parent.gameObject.layer);
					}
					break;
				case AddModuleTypes.AsChild:
					newObject.transform.parent = transform;
					if (SetLoaderLayer)
					{
						newObject.gameObject.SetLayer(transform.gameObject.layer);
					}
					break;
				case AddModuleTypes.AsRoot:
					break;
			}

			newObject.transform.localPosition = localPosition;
			newObject.transform.localEulerAngles = localRotation;
			newObject.transform.localScale = localScale;
			
			// Instance is set before the hook and the event fire, so handlers can read it.
			Instance = newObject;
			OnModuleLoaded();
			if (ModuleLoaded != null)
			{
				ModuleLoaded.Invoke();
			}

			if (!DestroyStubAfterLoad)
			{
				return;
			}
			if (AddModuleType == AddModuleTypes.AsChild && gameObject == Stub)
			{
				Debug.LogError("Cannot destroy module loader because it will destroy module instance");
				return;
			}
			Destroy(Stub);
		}

		private void TryLoadBundle()
		{
			if (IsLoading)
			{
				// The earlier wait is unsubscribed first, so only one callback is registered at a
				// time.
				AppView.Bundles.UnsubscribeLoadingGameObject(_waitingBundleObject, OnObjectLoaded);
				_waitingBundleObject = null;
			}

			if (string.IsNullOrEmpty(BundleObjectName))
			{
				Log.Error("ModuleLoader: Cannot load bundle for empty BundleObjectName", null, gameObject);
				return;
			}

			if (!AppView.Bundles.CanGetBundleForGameObject(BundleObjectName))
			{
				Log.Error(string.Format("ModuleLoader: Bundle for object {0} does not exist", BundleObjectName), null, gameObject);
				return;
			}

			var go = AppView.Bundles.GetOrWaitGameObject(BundleObjectName, RiseLoadPriority, OnObjectLoaded);

			// An object that is already available is handled at once. Otherwise the name is stored
			// and OnObjectLoaded runs later.
			if (go)
			{
				OnObjectLoaded(go);
			}
			else
			{
				_waitingBundleObject = BundleObjectName;
			}
		}

		private void OnObjectLoaded(GameObject obj)
		{
			// Pending state is cleared first. A null object logs an error and leaves no instance.
			_waitingBundleObject = null;
			ModuleTemplate = obj;
			if (ModuleTemplate)
			{
				AddModule();
			}
			else
			{
				Log.ErrorFormat("ModuleLoader: Failed to load bundle object = {0}", BundleObjectName);
			}
		}

		private void StopWaitForLoad()
		{
			// Tolerates a null AppView.Bundles.
			if (LoadSource == LoadSources.RemoteBundle && IsLoading && AppView.Bundles != null)
			{
				AppView.Bundles.UnsubscribeLoadingGameObject(_waitingBundleObject, OnObjectLoaded);
			}
		}

		private void TryResumeDownLoad()
		{
			if (!IsLoading || LoadSource != LoadSources.RemoteBundle)
			{
				return;
			}
			TryLoadBundle();
		}
		
		/// <summary>
		/// With destroyInstance false, the instance stays in the scene but the loader forgets it,
		/// so the next Load creates a new one.
		/// </summary>
		protected virtual void Unload(bool destroyInstance)
		{
			if (!Instance)
			{
				return;
			}
			if (destroyInstance)
			{
				Destroy(Instance);
			}
			Instance = null;
		}
	}
}
