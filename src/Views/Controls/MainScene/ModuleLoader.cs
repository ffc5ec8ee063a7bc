/*
 * Creates a module GameObject, either from a local prefab or from an object fetched out of an
 * asset bundle, at the moment chosen by LoadType. It then hides or removes the module according to
 * UnloadType. Awake, Start, OnEnable and LoadOnDemand all lead into Load, which either
 * instantiates ModuleTemplate through AddModule or asks AppView.Bundles for the object. A bundle
 * request that does not return an object at once is remembered in _waitingBundleObject. OnDisable
 * unsubscribes from that request and OnEnable resumes it.
 */
using System;
using System.Collections;
using System.Reflection;
using Assets.Views.Base;
using Assets.Views.Common.Utils;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using UnityEngine;

namespace Assets.Views.Controls.MainScene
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
            /// <summary>
            /// Module will be added as child for ModuleLoader gameobject
            /// </summary>
            AsChild,
            /// <summary>
            /// Module will be added as child to ModuleLoader parent gameobject
            /// </summary>
            NearSelf,
            /// <summary>
            /// Module will be added with no parent (to root)
            /// </summary>
            AsRoot
        }

        public enum LoadSources
        {
            LocalPrefab,
            RemoteBundle
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public LoadTypes LoadType;
        public UnloadTypes UnloadType;
        public AddModuleTypes AddModuleType;
        public LoadSources LoadSource;

        public GameObject ModuleTemplate;
        public float DelaySeconds;

        public string BundleObjectName;
        public bool RiseLoadPriority;

        public bool SetLoaderLayer = true;

        public bool DestroyStubAfterLoad;
        public GameObject Stub;

        public event Action ModuleLoaded;

        /// <summary>
        /// Name of the bundle object whose load callback is still subscribed. It is null or empty
        /// when no request is pending.
        /// </summary>
        private string _waitingBundleObject;

        public GameObject Instance { get; private set; }

        public void LoadOnDemand()
        {
            if (LoadType == LoadTypes.OnDemand)
            {
                Load();
            }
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

        protected IEnumerator Start()
        {
            // Only Delayed and OnFirstFixedUpdate load here. Every other LoadType does nothing in
            // Start.
            switch (LoadType)
            {
                case LoadTypes.Delayed:
                    {
                        // WaitForSeconds counts scaled time, so while timeScale is 0 the delay
                        // does not end.
                        yield return new WaitForSeconds(DelaySeconds);
                        Load();
                        break;
                    }
                case LoadTypes.OnFirstFixedUpdate:
                    {
                        yield return new WaitForFixedUpdate();
                        Load();
                        break;
                    }
            }
        }

        protected void OnEnable()
        {
            if (LoadType == LoadTypes.OnEnable)
            {
                Load();
            }

            // A module kept alive by DisableOnly is shown again here. If LoadType is OnEnable, the
            // Load above returns early in AddModule because Instance already exists.
            if (Instance && UnloadType == UnloadTypes.DisableOnly)
            {
                Instance.SetActive(true);
            }

            // Restarts a bundle request that OnDisable paused. With DestroyOnDisable the pending
            // name was cleared, so nothing resumes here.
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
                    Unload();
                }

                // When a module exists, the method returns after applying UnloadType. Pending
                // bundle subscriptions are therefore only dropped when no module has been created
                // yet.
                return;
            }

            StopWaitForLoad();

            if (UnloadType == UnloadTypes.DestroyOnDisable)
            {
                _waitingBundleObject = null; // в этом случае загрузка /необязательна/ и перезапускается при вызове OnEnable()
            }
        }

        protected virtual void OnModuleLoaded()
        { }

        protected virtual void Load()
        {
            // After a successful bundle load, ModuleTemplate holds the loaded object, so later
            // loads instantiate it directly instead of fetching it again.
            if (LoadSource == LoadSources.RemoteBundle && !ModuleTemplate)
            {
                TryLoadBundle();
            }
            else
            {
                AddModule();
            }
        }

        private void AddModule()
        {
            if (!ModuleTemplate)
            {
                Log.Error("ModuleLoader fail: 'Module' is null @" + gameObject.name, null, this);
                return;
            }

            // Guards against a second instantiation when several load triggers fire.
            if (Instance)
            {
                return; // уже есть 
            }

            var module = Instantiate(ModuleTemplate) as GameObject;
            if (!module)
            {
                Log.Error("ModuleLoader fail: Couldn't instantiate module @" + gameObject.name, null, this);
                return;
            }

            // set parent
            var t = module.transform;
            // Local position, rotation and scale are captured before reparenting and written back
            // afterwards. Assigning transform.parent keeps the world pose, which would otherwise
            // change these local values.
            Vector3 localsPosition = t.localPosition;
            Vector3 localEulerAngles = t.localEulerAngles;
            Vector3 localScale = t.localScale;

            switch (AddModuleType)
            {
                case AddModuleTypes.NearSelf:
                    {
                        t.parent = transform.parent;
                        if (SetLoaderLayer && transform.parent)
                        {
                            module.gameObject.SetLayer(transform.parent.gameObject.layer);
                        }
                        break;
                    }
                case AddModuleTypes.AsChild:
                    {
                        t.parent = transform;
                        if (SetLoaderLayer)
                        {
                            module.gameObject.SetLayer(transform.gameObject.layer);
                        }
                        break;
                    }
                // Leaves the module without a parent, so the restored local values become its
                // world values.
                case AddModuleTypes.AsRoot:
                    //пусто
                    break;
            }

            t.localPosition = localsPosition;
            t.localEulerAngles = localEulerAngles;
            t.localScale = localScale;

            // register instance
            Instance = module;

            OnModuleLoaded();

            if (ModuleLoaded != null)
            {
                ModuleLoaded();
            }

            if (DestroyStubAfterLoad)
            {
                // If the stub is the loader itself and the module is its child, destroying the
                // stub would also destroy the module. The code logs and keeps both instead.
                if (AddModuleType == AddModuleTypes.AsChild && gameObject == Stub)
                {
                    Debug.LogError("Cannot destroy module loader because it will destroy module instance");
                    return;
                }

                Destroy(Stub);
            }

        }

        private void TryLoadBundle()
        {
            // Drops any earlier subscription first, so OnObjectLoaded is never registered twice
            // for this loader.
            if (!string.IsNullOrEmpty(_waitingBundleObject))
            {
                AppView.Bundles.UnsubscribeLoadingGameObject(_waitingBundleObject, OnObjectLoaded, null);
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

            // A non-null result is handled immediately. A null result leaves the name in
            // _waitingBundleObject, so OnEnable can retry the request and OnDisable can
            // unsubscribe from it.
            GameObject obj = AppView.Bundles.GetOrWaitGameObject(BundleObjectName, RiseLoadPriority, OnObjectLoaded, null);
            if (obj)
            {
                OnObjectLoaded(obj);
            }
            else
            {
                _waitingBundleObject = BundleObjectName;
            }
        }

        private void OnObjectLoaded(GameObject obj)
        {
            _waitingBundleObject = null;
            // A null result also writes null into ModuleTemplate, so the next Load goes back to
            // the bundle.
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
            // Leaves _waitingBundleObject set, so TryResumeDownLoad can request the same object
            // again on the next OnEnable.
            if (AppView.Bundles != null && LoadSource == LoadSources.RemoteBundle)
            {
                if (!string.IsNullOrEmpty(_waitingBundleObject))
                {
                    AppView.Bundles.UnsubscribeLoadingGameObject(_waitingBundleObject, OnObjectLoaded, null);
                }
            }
        }

        private void TryResumeDownLoad()
        {
            if (string.IsNullOrEmpty(_waitingBundleObject) || LoadSource != LoadSources.RemoteBundle)
            {
                return;
            }

            TryLoadBundle();
        }

        [ContextMenu("Unload Module")]
        protected virtual void Unload()
        {
            if (!Instance)
            {
                return;
            }

            // Destroy takes effect at the end of the frame, but Instance is cleared at once so a
            // following AddModule creates a fresh copy.
            Destroy(Instance);
            Instance = null;
        }
    }
}
