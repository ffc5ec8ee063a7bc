using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Views.Common.Utils
{
    /// <summary>
    /// GameObject helpers the views and the navigation use to build and walk the hierarchy.
    /// </summary>
    public static class GameObjectExtensions
    {
        /// <summary>
        /// An empty child on the parent's layer, at the parent's origin.
        /// </summary>
        public static GameObject AddChild(this GameObject parent)
        {
            var go = new GameObject("GameObject");
            Attach(parent, go);
            return go;
        }

        /// <summary>
        /// Clones the prefab under the parent, runs init on the clone (then shows it, if activate),
        /// then lets the clone's behaviours finish their start (IInstantiateInitable) so they see
        /// what init set.
        /// </summary>
        public static GameObject AddChildWithInit(this GameObject parent, GameObject prefab, Action<GameObject> init = null, bool activate = false)
        {
            var go = Object.Instantiate(prefab) as GameObject;
            if (go == null)
                return null;
            Attach(parent, go);
            if (init != null)
                init(go);
            if (activate)
                go.SetActive(true);
            InstantiateInitController.InitPending();
            return go;
        }

        private static void Attach(GameObject parent, GameObject go)
        {
            if (parent == null)
                return;
            var t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }

        public static T GetOrAddComponent<T>(this GameObject go) where T : Component
        {
            var c = go.GetComponent<T>();
            return c != null ? c : go.AddComponent<T>();
        }

        /// <summary>
        /// Sets the layer of the object and all its children.
        /// </summary>
        public static void SetLayer(this GameObject go, int layer)
        {
            go.layer = layer;
            foreach (Transform child in go.transform)
                SetLayer(child.gameObject, layer);
        }

        /// <summary>
        /// The first component of type T (usually an interface) on the object or its parents.
        /// </summary>
        public static T GetComponentInParentsAs<T>(this GameObject go) where T : class
        {
            for (var t = go.transform; t != null; t = t.parent)
            {
                foreach (var c in t.GetComponents<Component>())
                {
                    var res = c as T;
                    if (res != null)
                        return res;
                }
            }
            return null;
        }

        public static IEnumerable<T> GetComponentsInChildrenAs<T>(this GameObject go) where T : class
        {
            foreach (var c in go.GetComponentsInChildren<Component>(true))
            {
                var res = c as T;
                if (res != null)
                    yield return res;
            }
        }

        /// <summary>
        /// Shows or hides the object's widget without deactivating it, so its bindings stay
        /// live.
        /// </summary>
        public static void SetVisible(this GameObject go, bool visible)
        {
            var widget = go.GetComponent<UIWidget>();
            if (widget != null)
                widget.enabled = visible;
        }
    }
}
