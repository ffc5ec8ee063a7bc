/*
 * Holds a configured set of prefabs and serves them to the form manager, which it joins on Awake
 * as FormManager.PrefabManager. Each prefab flagged for it gets one inactive copy, created up
 * front and parented under this object. GetInstance lends that copy out and marks it taken, and
 * DerstoyInstance hides it and makes it available again. GetInstanceOrPrefab falls back to the
 * prefab asset while the copy is taken. Lookups compare the hash of a path with each item's Id.
 */
using System;
using UnityEngine;
using Assets.Dependencies.Logging;
using Assets.ViewModel.Base.Common.Navigation;
using System.Reflection;

namespace Assets.Views.Base.Common.Managing
{
    public class CachePrefabHolder : MonoBehaviour, IFormPrefabManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// PreInstantiatedUsedNow is true while the single pre-made copy is lent out, and only
        /// DerstoyInstance clears it.
        /// </summary>
        [Serializable]
        public class PrefabItem
        {
            [HideInInspector]
            public int Id;
            public GameObject Prefab;
            public bool NeedPreInstantiate;
			[HideInInspector]
            [NonSerialized]
            public GameObject PreInstantiatedPrefab;
            public bool PreInstantiatedUsedNow;
        }

        public PrefabItem[] Prefabs;

        protected void Awake()
        {
            // A second holder still replaces the first one; only an error is logged.
            if (FormManager.PrefabManager != null)
            {
                Log.Error("Double instance!");
            }
            FormManager.PrefabManager = this;
            PreInstantiating ();
        }

        private void PreInstantiating()
        {
            foreach (var item in Prefabs)
            {
                if (!item.Prefab || !item.NeedPreInstantiate)
                {
                    continue;
                }

                // The prefab is switched off while it is copied, so the copy starts inactive and
                // its components are not enabled at creation. The prefab's own active state is
                // then restored.
                var isActive = item.Prefab.activeSelf;
                item.Prefab.SetActive(false);
                item.PreInstantiatedPrefab = Instantiate(item.Prefab) as GameObject;
                if (item.PreInstantiatedPrefab)
                {
                    item.PreInstantiatedPrefab.SetActive(false);
                    item.PreInstantiatedPrefab.transform.parent = transform;
                }
                item.Prefab.SetActive(isActive);
            }
        }

        protected void OnDestroy()
        {
            // Clears the registration only if no other holder has replaced this one.
            if (FormManager.PrefabManager == this)
            {
                FormManager.PrefabManager = null;
            }
        }

        private PrefabItem FindItem(string path)
        {
            // The first item whose Id equals the path's hash is returned; with no match the result
            // is null.
            var id = path.GetHashCode();
            foreach (var item in Prefabs)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        public GameObject GetPrefab(string path)
        {
            var item = FindItem(path);
            return item == null ? null : item.Prefab;
        }

        public GameObject GetInstance(string path)
        {
            var item = FindItem(path);
            // Each item lends out at most one copy at a time; a second request before it is
            // returned gets null.
            if (item == null || item.PreInstantiatedUsedNow)
            {
                return null;
            }
            item.PreInstantiatedUsedNow = true;
            return item.PreInstantiatedPrefab;
        }

        public GameObject GetInstanceOrPrefab(string path)
        {
            var item = FindItem(path);
            if (item == null)
            {
                return null;
            }
            // Does not mark the copy as taken, so the caller gets either the free copy or the
            // prefab asset.
            return item.PreInstantiatedPrefab && !item.PreInstantiatedUsedNow ? item.PreInstantiatedPrefab : item.Prefab;
        }

        public bool IsHaveInstance(GameObject obj)
        {
            PrefabItem item;
            return IsHaveInstance(obj, out item);
        }

        public bool IsHaveInstance(GameObject obj, out PrefabItem item)
        {
            item = null;
            if (!obj)
            {
                return false;
            }

            // Only pre-made copies match. Prefab assets and any other instances return false.
            foreach (var it in Prefabs)
            {
                if (it.PreInstantiatedPrefab != obj)
                {
                    continue;
                }
                item = it;
                return true;
            }
            return false;
        }

        public void ActivateInstance(GameObject obj)
        {
            // A component implementing IGentlyDisabler handles enabling itself, and the object is
            // made active only if it is not already.
            var gently = obj.GetComponent(typeof(IGentlyDisabler)) as IGentlyDisabler;
            if (gently != null)
            {
                gently.EnableGently();
                if (!obj.activeSelf)
                {
                    obj.SetActive(true);
                }
                return;
            }
            obj.SetActive(true);
        }

        public void DiactivateInstance(GameObject obj)
        {
            var gently = obj.GetComponent(typeof(IGentlyDisabler)) as IGentlyDisabler;
            if (gently != null)
            {
                gently.DisableGently();
                return;
            }
            obj.SetActive(false);
        }

        /// <summary>
        /// Returns false for objects that are not pre-made copies, leaving their cleanup to the
        /// caller. A pre-made copy is not destroyed: it is hidden and GetInstance can lend it out
        /// again.
        /// </summary>
        public bool DerstoyInstance(GameObject obj)
        {
            PrefabItem item;
            var isInstance = IsHaveInstance(obj, out item);
            if (!isInstance)
            {
                return false;
            }

            DiactivateInstance(obj);

            item.PreInstantiatedUsedNow = false;
            return true;
        }
    }
}
