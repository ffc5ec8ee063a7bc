/*
 * Scene-wide cache of prefabs, some of which are instantiated once at Awake and then lent out.
 * Awake registers the component as the static Instance. It builds hidden, inactive copies for
 * items flagged NeedPreInstantiate and parents them under this object. Lookups hash the path
 * string and compare it with each item's Id. GetInstance marks a copy as borrowed, and
 * DerstoyInstance hides the copy and frees it again. GetInstanceOrPrefab falls back to the raw
 * prefab while the copy is borrowed.
 */
using System;
using System.Reflection;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.Model.Common.Logging;
using UnityEngine;
using Assets.Dependencies.Logging;
using Assets.ViewModel.Common.Navigation;

namespace Assets.Views.Controls.MainScene
{
    public class CachePrefabHolder : MonoBehaviour
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static CachePrefabHolder _instance;
        public PrefabItem[] Prefabs;

        public static CachePrefabHolder Instance
        {
            get { return _instance; }
        }

        [Serializable]
        public class PrefabItem
        {
            [HideInInspector]
            public int Id;
            public GameObject Prefab;
            public bool NeedPreInstantiate;

            [NonSerialized]
            [HideInInspector]
            public GameObject PreInstantiatedPrefab;

            /// <summary>
            /// True while the pre-instantiated copy is lent out. GetInstance sets it and
            /// DerstoyInstance clears it.
            /// </summary>
            public bool PreInstantiatedUsedNow;
        }

        private void Awake()
        {
            if (_instance != null)
            {
                // A second holder only logs here and then replaces the first as Instance, so the
                // last one to wake wins.
                Log.Error("Double instance!");
            }
            _instance = this;

            PreInstantiating();
        }

        private void OnDestroy()
        {
            // Clears the static reference only if it still points here, so destroying an older
            // duplicate does not wipe out the newer one.
            if (_instance == this)
            {
                _instance = null;
            }
        }

        private void PreInstantiating()
        {
            foreach (var item in Prefabs)
            {
                if (item.Prefab && item.NeedPreInstantiate)
                {
                    // The template is deactivated before cloning so the clone is created inactive
                    // and its Awake and OnEnable do not run yet. The template's own active state
                    // is put back afterwards.
                    bool active = item.Prefab.activeSelf;
                    item.Prefab.SetActive(false);
                    item.PreInstantiatedPrefab = Instantiate(item.Prefab) as GameObject;
                    if (item.PreInstantiatedPrefab)
                    {
                        item.PreInstantiatedPrefab.SetActive(false);
                        // Parenting the hidden copies under the holder ties their lifetime to it.
                        item.PreInstantiatedPrefab.transform.parent = transform;
                    }
                    item.Prefab.SetActive(active);
                }
            }
        }

        private PrefabItem FindItem(string path)
        {
            // A null path throws here. When several items share the same Id, the first one in
            // array order is returned.
            int id = path.GetHashCode();

            foreach (var item in Prefabs)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Получить префаб для передачи его в LegacyPopupSystem (InnerPopupBinding)
        /// </summary>
        /// <param name="path">Пусть в формате "Dlgs/DialogObject"</param>
        /// <returns>Префаб объект, если он определен и задействователн в кэше</returns>
        public GameObject GetPrefab(string path)
        {
            var item = FindItem(path);
            return item != null ? item.Prefab : null;
        }

        /// <summary>
        /// Получить префаб-инстанс и отметить его как занятый
        /// </summary>
        /// <param name="path">Пусть в формате "Dlgs/DialogObject"</param>
        /// <returns>Объект, если он определен в кэше и еще не занят</returns>
        public GameObject GetInstance(string path)
        {
            var item = FindItem(path);

            // Returns null for an unknown path and while the copy is borrowed. An item that was
            // never pre-instantiated gets marked as used and returns null.
            if (item == null || item.PreInstantiatedUsedNow)
            {
                return null;
            }

            item.PreInstantiatedUsedNow = true;
            return item.PreInstantiatedPrefab;
        }

        /// <summary>
        /// Получить префаб-инстанс, если он есть в кэше и не занят,иначе просто префаб
        /// </summary>
        /// <param name="path">Пусть в формате "Dlgs/DialogObject"</param>
        /// <returns>Если префаб определен в кэше, то префаб-инстанс или просто префаб, иначе - NULL</returns>
        public GameObject GetInstanceOrPrefab(string path)
        {
            var item = FindItem(path);

            if (item == null)
            {
                return null;
            }

            // The Unity bool test also rejects a copy that Unity has already destroyed, so the raw
            // prefab is returned in that case.
            if (item.PreInstantiatedPrefab != null && item.PreInstantiatedPrefab && !item.PreInstantiatedUsedNow)
            {
                return item.PreInstantiatedPrefab;
            }

            return item.Prefab;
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

            foreach (var i in Prefabs)
            {
                // Matches by reference only against the pre-instantiated copies, so a raw prefab
                // or any other clone is not recognized.
                if (i.PreInstantiatedPrefab != obj)
                {
                    continue;
                }

                item = i;
                return true;
            }

            return false;
        }

        public void ActivateInstance(GameObject obj)
        {
            // With a gentle disabler, the object is made visible through it and then activated
            // only if it is inactive. Without one, it is simply activated.
            var gentlyDisabler = obj.GetComponent(typeof(IGentlyDisabler)) as IGentlyDisabler;
            if (gentlyDisabler != null)
            {
                gentlyDisabler.EnableGently();
                if (!obj.activeSelf)
                {
                    obj.SetActive(true);
                }
            }
            else
            {
                obj.SetActive(true);
            }
        }

        public void DiactivateInstance(GameObject obj)
        {
            var gentlyDisabler = obj.GetComponent(typeof(IGentlyDisabler)) as IGentlyDisabler;
            // The gentle path only hides the object and never calls SetActive(false), so the
            // object stays active in the hierarchy.
            if (gentlyDisabler != null)
            {
                gentlyDisabler.DisableGently();
            }
            else
            {
                obj.SetActive(false);
            }
        }

        /// <summary>
        /// Вернуть префаб-инстанс в кэш, то есть деактивировать и сделать снова доступным
        /// </summary>
        public bool DerstoyInstance(GameObject obj)
        {
            PrefabItem prefabItem;

            bool isHaveInstance = IsHaveInstance(obj, out prefabItem);
            if (!isHaveInstance)
            {
                return false;
            }

            // The copy is hidden before it is freed, so the next GetInstance receives it in the
            // hidden state.
            DiactivateInstance(obj);
            prefabItem.PreInstantiatedUsedNow = false;
            return true;
        }
    }
}
