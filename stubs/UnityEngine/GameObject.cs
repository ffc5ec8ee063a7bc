// Stands in for UnityEngine.GameObject: a named holder of components with activation, messages and lookups.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool isAsset;
        internal bool dontDestroyOnLoad;
        private Transform _transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type type in components) AddComponent(type);
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            _transform = new Transform();
            _transform.go = this;
            this.components.Add(_transform);
            Scene.Register(this);
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// This stub keeps any int, while Unity takes only layers 0 to 31 and rejects any other
        /// value.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// This stub accepts any string as a tag, unlike Unity, which throws when the tag is not
        /// defined in the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf { get { return activeSelfFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || isAsset) return false;
                for (Transform t = _transform; t != null; t = t.parent)
                    if (!t.go.activeSelfFlag) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            activeSelfFlag = value;
            Scene.RefreshActivation(this);
        }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        /// <summary>
        /// This stub creates and attaches whatever component type it is given, a second Transform
        /// included. Unity refuses a Transform, and any component that may not appear twice on one
        /// object, and returns null for them.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            Scene.SerializedDefaults(c);
            components.Add(c);
            Scene.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in components)
                if (c.GetType().Name == type) return c;
            return null;
        }

        public T[] GetComponents<T>() { return Cast<T>(Collect(typeof(T), false, true, false)); }

        public T GetComponentInChildren<T>() { return (T)(object)First(Collect(typeof(T), true, false, false)); }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Cast<T>(Collect(typeof(T), includeInactive, false, false)); }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            result.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            return Collect(type, includeInactive, false, false).ToArray();
        }

        public T GetComponentInParent<T>() { return (T)(object)First(Collect(typeof(T), false, false, true)); }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Messages.SendToObject(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = false;
            foreach (Transform t in _transform.SelfAndDescendants())
                received |= Messages.SendToObject(t.go, methodName, parameter);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in Scene.Live())
            {
                if (!go.activeInHierarchy) continue;
                if (name.IndexOf('/') < 0) { if (go.name == name) return go; continue; }
                string path = name.TrimStart('/');
                string[] parts = path.Split('/');
                if (go.name != parts[parts.Length - 1]) continue;
                Transform t = go.transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0 && match; i--)
                {
                    t = t.parent;
                    match = t != null && t.name == parts[i];
                }
                if (match && (!name.StartsWith("/") || t.parent == null)) return go;
            }
            return null;
        }

        /// <summary>
        /// This stub searches for any string and gives null when nothing matches, unlike Unity,
        /// which throws for a tag that is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Scene.Live())
                if (go.activeInHierarchy && go.tag == tag) return go;
            return null;
        }

        // Components of the given type on this object (self), its children (depth first) or its parents.
        internal List<Component> Collect(Type type, bool includeInactive, bool selfOnly, bool parents)
        {
            List<Component> result = new List<Component>();
            IEnumerable<Transform> objects = selfOnly ? new[] { _transform } : parents ? _transform.SelfAndAncestors() : _transform.SelfAndDescendants();
            foreach (Transform t in objects)
            {
                if (!selfOnly && !includeInactive && !t.go.activeInHierarchy) continue;
                foreach (Component c in t.go.components)
                    if (type.IsInstanceOfType(c)) result.Add(c);
            }
            return result;
        }

        internal static Component First(List<Component> list) { return list.Count > 0 ? list[0] : null; }

        internal static T[] Cast<T>(List<Component> list)
        {
            T[] result = new T[list.Count];
            for (int i = 0; i < list.Count; i++) result[i] = (T)(object)list[i];
            return result;
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }
}
