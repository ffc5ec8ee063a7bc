// Stands in for the engine's scene: the live objects, activation messages, destroying, cloning and level loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Scene
    {
        private static readonly List<GameObject> _objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> _destroyQueue = new List<Object>();
        private static readonly List<KeyValuePair<float, Object>> _delayed = new List<KeyValuePair<float, Object>>();

        internal static void Register(GameObject go) { if (!go.isAsset) _objects.Add(go); }

        internal static List<GameObject> Live() { return new List<GameObject>(_objects); }

        internal static Transform TransformOf(Object o)
        {
            GameObject go = o as GameObject;
            if (go != null) return go.transform;
            Component c = o as Component;
            return c != null ? c.transform : null;
        }

        internal static List<Object> FindAll(Type type)
        {
            List<Object> result = new List<Object>();
            foreach (GameObject go in _objects)
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { result.Add(go); continue; }
                foreach (Component c in go.components)
                {
                    Behaviour b = c as Behaviour;
                    if (type.IsInstanceOfType(c) && (b == null || b.enabledFlag)) result.Add(c);
                }
            }
            return result;
        }

        internal static void ComponentAdded(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || c.go.isAsset) return;
            behaviours.Add(mb);
            RefreshBehaviour(mb, true);
        }

        // Sends Awake, OnEnable and OnDisable to the behaviours under root after its activation changed.
        internal static void RefreshActivation(GameObject root)
        {
            if (root.isAsset) return;
            foreach (Transform t in root.transform.SelfAndDescendants())
                foreach (Component c in t.go.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.destroyed) RefreshBehaviour(mb, true);
                }
        }

        internal static void RefreshBehaviour(MonoBehaviour mb, bool objectChanged)
        {
            if (mb.go.isAsset) return;
            bool active = mb.go.activeInHierarchy;
            if (active && !mb.awoken)
            {
                mb.awoken = true;
                Messages.Send(mb, "Awake", null);
                if (mb.destroyed) return;
            }
            bool on = active && mb.enabledFlag && mb.awoken;
            if (on == mb.enabledSent) return;
            mb.enabledSent = on;
            if (on)
            {
                Messages.Send(mb, "OnEnable", null);
                if (!mb.started) mb.startQueued = true;
            }
            else
            {
                if (objectChanged) Coroutines.Stop(mb, c => true);
                Messages.Send(mb, "OnDisable", null);
            }
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (!obj) return;
            if (delay > 0f) _delayed.Add(new KeyValuePair<float, Object>(Time.time + delay, obj));
            else if (!_destroyQueue.Contains(obj)) _destroyQueue.Add(obj);
        }

        // End of frame: objects given to Destroy go now.
        internal static void FlushDestroyed()
        {
            for (int i = _delayed.Count - 1; i >= 0; i--)
                if (_delayed[i].Key <= Time.time) { _destroyQueue.Add(_delayed[i].Value); _delayed.RemoveAt(i); }
            while (_destroyQueue.Count > 0)
            {
                Object o = _destroyQueue[0];
                _destroyQueue.RemoveAt(0);
                DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            GameObject go = obj as GameObject;
            Component component = obj as Component;
            if (go != null)
            {
                List<Transform> all = new List<Transform>(go.transform.SelfAndDescendants());
                foreach (Transform t in all)
                    foreach (Component c in t.go.components.ToArray())
                    {
                        MonoBehaviour mb = c as MonoBehaviour;
                        if (mb != null && mb.enabledSent) { mb.enabledSent = false; Messages.Send(mb, "OnDisable", null); }
                    }
                foreach (Transform t in all)
                    foreach (Component c in t.go.components.ToArray())
                        RemoveComponent(c);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                foreach (Transform t in all)
                {
                    t.go.destroyed = true;
                    _objects.Remove(t.go);
                }
            }
            else if (component is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + component.name + "'.");
            }
            else if (component != null)
            {
                MonoBehaviour mb = component as MonoBehaviour;
                if (mb != null && mb.enabledSent) { mb.enabledSent = false; Messages.Send(mb, "OnDisable", null); }
                RemoveComponent(component);
                component.go.components.Remove(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void RemoveComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                Coroutines.Stop(mb, x => true);
                if (mb.awoken) Messages.Send(mb, "OnDestroy", null);
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        // Object.Instantiate: a GameObject is copied with its children; each component gets the
        // serialized fields of its original, references inside the copied hierarchy pointing at the copies.
        internal static Object Clone(Object original, Transform parent)
        {
            Transform source = TransformOf(original);
            if (source == null)
            {
                // An object outside any hierarchy is copied field by field with MemberwiseClone,
                // so any array or list it holds is shared by the original and the copy. Unity's
                // Instantiate copies the serialized data instead.
                Object copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(new IdentityComparer());
            GameObject root = CopyObjects(source, null, map);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component && !(pair.Key is Transform))
                    CopyFields((Component)pair.Key, (Component)pair.Value, map);
            root.transform.localPosition = source.localPosition;
            root.transform.localRotation = source.localRotation;
            root.transform.localScale = source.localScale;
            if (parent != null) root.transform.SetParent(parent, false);
            foreach (Transform t in root.transform.SelfAndDescendants())
                foreach (Component c in t.go.components)
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null) behaviours.Add(mb);
                }
            RefreshActivation(root);
            return map[original];
        }

        private static GameObject CopyObjects(Transform source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, false);
            copy.activeSelfFlag = source.go.activeSelfFlag;
            copy.layer = source.go.layer;
            copy.tag = source.go.tag;
            map[source.go] = copy;
            map[source] = copy.transform;
            if (parent != null)
            {
                copy.transform.parentTransform = parent;
                parent.children.Add(copy.transform);
            }
            copy.transform.localPosition = source.localPosition;
            copy.transform.localRotation = source.localRotation;
            copy.transform.localScale = source.localScale;
            foreach (Component c in source.go.components)
            {
                if (c is Transform) continue;
                Component componentCopy = (Component)Activator.CreateInstance(c.GetType(), true);
                componentCopy.go = copy;
                copy.components.Add(componentCopy);
                Behaviour b = c as Behaviour;
                if (b != null) ((Behaviour)componentCopy).enabledFlag = b.enabledFlag;
                map[c] = componentCopy;
            }
            foreach (Transform child in source.children) CopyObjects(child, copy.transform, map);
            return copy;
        }

        // The engine's own components keep only their [SerializeField] fields (an animator's controller).
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type type = from.GetType(); type != null && type != typeof(Component) && type != typeof(object); type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if ((!f.IsPublic || type.Assembly == typeof(Object).Assembly) && !f.IsDefined(typeof(SerializeField), true)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
        }

        // A [Serializable] class of the game's own with a plain constructor (not a list or an engine object),
        // which the engine's serializer keeps by value in the component that holds it.
        private static bool IsSerializedClass(Type type)
        {
            return type.IsClass && type.IsSerializable && !typeof(Object).IsAssignableFrom(type)
                && !type.FullName.StartsWith("System.", StringComparison.Ordinal) && type.GetConstructor(Type.EmptyTypes) != null;
        }

        // The engine's serializer leaves no serialized array, list or [Serializable] class null: a new
        // component's are empty.
        internal static void SerializedDefaults(Component c)
        {
            for (Type type = c.GetType(); type != null && type.Assembly != typeof(Object).Assembly; type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || f.GetValue(c) != null) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (f.FieldType.IsArray && f.FieldType.GetArrayRank() == 1) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(f.FieldType));
                    else if (IsSerializedClass(f.FieldType)) f.SetValue(c, Activator.CreateInstance(f.FieldType));
                }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            Object o = value as Object;
            Object mapped;
            if (o != null) return map.TryGetValue(o, out mapped) ? mapped : o;
            Array array = value as Array;
            if (array != null)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(copy.GetValue(i), map), i);
                return copy;
            }
            IList list = value as IList;
            if (list != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            if (value != null && IsSerializedClass(value.GetType()))
            {
                object copy = Activator.CreateInstance(value.GetType());
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }

        private sealed class IdentityComparer : IEqualityComparer<Object>
        {
            public bool Equals(Object a, Object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(Object o) { return o.GetInstanceID(); }
        }

        // Application.LoadLevel: every object not kept with DontDestroyOnLoad goes, the player builds
        // the new level, and every behaviour hears OnLevelWasLoaded (not for the first level, at start).
        internal static void LoadLevel(int level, bool first)
        {
            foreach (GameObject go in Live())
                if (go && go.transform.parent == null && !go.dontDestroyOnLoad) DestroyNow(go);
            Application.loadedLevel = level;
            if (PlayerLoop.LoadScene != null) PlayerLoop.LoadScene(level);
            if (first) return;
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb && mb.isActiveAndEnabled) Messages.Send(mb, "OnLevelWasLoaded", level);
        }
    }
}
