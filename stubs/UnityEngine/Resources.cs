// Stands in for UnityEngine.Resources: prefabs are text files of components, child objects and field values, ScriptableObject assets are a type name and JSON fields, data files are read as text, art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();

        private static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance.IsAssignableFrom(typeof(GameObject)))
            {
                GameObject prefab = LoadPrefab(path);
                if (prefab != null || systemTypeInstance == typeof(GameObject)) return prefab;
            }
            Object asset = LoadAsset(path, systemTypeInstance);
            if (asset != null) return asset;
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                string file = DataFile(path);
                if (file != null) return new TextAsset { name = Path.GetFileNameWithoutExtension(file), bytes = File.ReadAllBytes(file) };
            }
            return Placeholder(path, systemTypeInstance);
        }

        // Art is not shipped: a blank object of the asked type stands for it.
        internal static Object Placeholder(string path, Type type)
        {
            if (type == typeof(Texture)) type = typeof(Texture2D);
            bool art = typeof(Texture).IsAssignableFrom(type) || type == typeof(Sprite) || type == typeof(AudioClip)
                || type == typeof(Font) || type == typeof(Material) || type == typeof(TextAsset);
            if (!art) return null;
            Object placeholder = type == typeof(Material) ? new Material(Shader.Find("")) : (Object)Activator.CreateInstance(type, true);
            placeholder.name = Path.GetFileName(path);
            return placeholder;
        }

        private static string DataFile(string path)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            if (!Directory.Exists(dir)) return null;
            foreach (string file in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
                if (Path.GetExtension(file) != ".prefab") return file;
            return null;
        }

        // A prefab: Resources/<path>.prefab, one entry a line, indented two spaces a level.
        //   Full.Type.Name          a component on the object the indentation names (the root at no indent)
        //   Name: Type Type         a child object of that object, with its components; it (the object, its
        //                           transform, or its component of the field's type) fills the field Name
        //                           of the parent's components; Holder.Name is the field Name of the
        //                           [Serializable] class in field Holder
        //   Name = value            sets that field (or Name[i], an array or list element; Holder.Name,
        //                           Holder[i].Name: in element i of the list Holder; Holder[i].Inner.Name)
        //                           on the object's components: an enum name, a number, a text, a vector
        //                           (x y), or, for an object field, the path of another prefab or of an
        //                           asset (art: a blank placeholder), or /Child/Path, an object of this
        //                           prefab (/ alone: its root); or their property of that name
        //                           (enabled = false, localPosition = 0 0 1)
        //   # ...                   a comment
        private static GameObject LoadPrefab(string path)
        {
            GameObject prefab;
            if (_prefabs.TryGetValue(path, out prefab) && prefab) return prefab;
            string file = Path.Combine(Root, path + ".prefab");
            if (!File.Exists(file)) return null;
            prefab = new GameObject(Path.GetFileName(path), true);
            List<GameObject> levels = new List<GameObject> { prefab };
            List<Tuple<GameObject, string, string, GameObject>> fills = new List<Tuple<GameObject, string, string, GameObject>>();
            foreach (string line in File.ReadAllLines(file))
            {
                string entry = line.Trim();
                if (entry.Length == 0 || entry.StartsWith("#")) continue;
                int depth = Math.Min((line.Length - line.TrimStart().Length) / 2, levels.Count - 1);
                GameObject owner = levels[depth];
                levels.RemoveRange(depth + 1, levels.Count - depth - 1);
                int equals = entry.IndexOf('='), colon = entry.IndexOf(':');
                if (equals > 0)
                {
                    fills.Add(Tuple.Create(owner, entry.Substring(0, equals).Trim(), entry.Substring(equals + 1).Trim(), (GameObject)null));
                    continue;
                }
                string[] types = (colon > 0 ? entry.Substring(colon + 1) : entry).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                GameObject target = owner;
                if (colon > 0)
                {
                    string field = entry.Substring(0, colon).Trim();
                    target = new GameObject(field, true);
                    target.transform.SetParent(owner.transform, false);
                    levels.Add(target);
                    fills.Add(Tuple.Create(owner, field, (string)null, target));
                }
                foreach (string typeName in types)
                {
                    Type type = FindType(typeName);
                    if (type == null) Debug.LogWarning("The referenced script (" + typeName + ") on prefab " + path + " is missing!");
                    else target.AddComponent(type);
                }
            }
            _prefabs[path] = prefab;
            // As the editor does when a script is added, each script's Reset runs once the objects are built,
            // before the fields written are set.
            foreach (Transform t in prefab.transform.SelfAndDescendants())
                foreach (Component c in t.go.components.ToArray())
                    if (c is MonoBehaviour) Messages.Send(c, "Reset", null);
            foreach (Tuple<GameObject, string, string, GameObject> fill in fills)
                if (!SetField(fill.Item1, fill.Item2, fill.Item3, fill.Item4) && fill.Item4 == null)
                    Debug.LogWarning("No component on " + fill.Item1.name + " in prefab " + path + " takes " + fill.Item2 + ".");
            return prefab;
        }

        // Sets the serialized field (Name or Name[i], or Holder.Name for a field of a [Serializable] class the
        // component holds) on each component of owner that has one: to the child object given, or to the value
        // written. A value for a name no field has sets the component's property of that name (enabled).
        private static bool SetField(GameObject owner, string spec, string value, GameObject child)
        {
            int dot = spec.LastIndexOf('.');
            int bracket = spec.IndexOf('[', dot + 1);
            string name = bracket > 0 ? spec.Substring(dot + 1, bracket - dot - 1) : spec.Substring(dot + 1);
            int index = bracket > 0 ? int.Parse(spec.Substring(bracket + 1).TrimEnd(']')) : -1;
            bool set = false;
            foreach (Component component in owner.components)
            {
                object holder = component;
                if (dot > 0) holder = Holder(component, spec.Substring(0, dot));
                if (holder == null) continue;
                System.Reflection.FieldInfo field = SerializedField(holder.GetType(), name);
                if (field == null)
                {
                    System.Reflection.PropertyInfo property = child == null ? holder.GetType().GetProperty(name) : null;
                    if (property == null || !property.CanWrite || !property.PropertyType.IsPrimitive && property.PropertyType != typeof(Vector3)) continue;
                    property.SetValue(holder, Parse(property.PropertyType, value));
                    set = true;
                    continue;
                }
                Type type = index < 0 ? field.FieldType : field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType.GetGenericArguments()[0];
                object item = child != null ? Part(child, type) : value.StartsWith("/") ? Inner(owner, value, type) : Parse(type, value);
                if (item == null) continue;
                if (index < 0) field.SetValue(holder, item);
                else SetElement(field.GetValue(holder), index, item);
                set = true;
            }
            return set;
        }

        // The [Serializable] class at Holder (a field of the component), Holder[i] (an element of its array or
        // list) or Holder.Inner..., made where it is still missing, as the engine's serializer leaves none null.
        private static object Holder(object target, string spec)
        {
            foreach (string part in spec.Split('.'))
            {
                int bracket = part.IndexOf('[');
                System.Reflection.FieldInfo field = SerializedField(target.GetType(), bracket > 0 ? part.Substring(0, bracket) : part);
                if (field == null) return null;
                Type type = bracket < 0 ? field.FieldType : field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType.GetGenericArguments()[0];
                object value = field.GetValue(target);
                int index = bracket < 0 ? -1 : int.Parse(part.Substring(bracket + 1).TrimEnd(']'));
                object item = index < 0 ? value : index < ((System.Collections.IList)value).Count ? ((System.Collections.IList)value)[index] : null;
                if (item == null)
                {
                    item = Activator.CreateInstance(type, true);
                    if (index < 0) field.SetValue(target, item);
                    else SetElement(value, index, item);
                }
                target = item;
            }
            return target;
        }

        private static System.Reflection.FieldInfo SerializedField(Type type, string name)
        {
            const System.Reflection.BindingFlags fields = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
            System.Reflection.FieldInfo field = null;
            for (Type t = type; t != null && field == null; t = t.BaseType) field = t.GetField(name, fields);
            return field == null || !field.IsPublic && !field.IsDefined(typeof(SerializeField), true) ? null : field;
        }

        // What of a child object a field of the given type takes: the object, its transform or its component.
        private static object Part(GameObject child, Type type)
        {
            if (type.IsAssignableFrom(typeof(GameObject))) return child;
            foreach (Component c in child.components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        // An object of the prefab the owner is in, by its path from the prefab's root (/ alone: the root).
        private static object Inner(GameObject owner, string path, Type type)
        {
            Transform root = owner.transform.root;
            Transform target = path == "/" ? root : root.Find(path.Substring(1));
            return target == null ? null : Part(target.gameObject, type);
        }

        private static object Parse(Type type, string value)
        {
            if (type == typeof(string)) return value;
            if (type.IsEnum) return Enum.Parse(type, value);
            if (type.IsPrimitive) return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
            if (type == typeof(Vector3) || type == typeof(Vector2))
            {
                float[] xyz = Array.ConvertAll(value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture));
                return type == typeof(Vector2) ? (object)new Vector2(xyz[0], xyz[1]) : new Vector3(xyz[0], xyz[1], xyz[2]);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                GameObject prefab = LoadPrefab(value);
                return prefab == null ? LoadAsset(value, type) ?? Placeholder(value, type) : Part(prefab, type);
            }
            return null;
        }

        // Element index of an array (as long as its field's initializer makes it) or of a list (grown to hold it).
        private static void SetElement(object collection, int index, object item)
        {
            System.Collections.IList list = (System.Collections.IList)collection;
            while (list.Count <= index) list.Add(null);
            list[index] = item;
        }

        // A ScriptableObject asset: Resources/<path>.asset holds the type's full name on its first
        // line and its serialized fields (public and [SerializeField]) as JSON after it.
        private static Object LoadAsset(string path, Type asked)
        {
            string file = Path.Combine(Root, path + ".asset");
            if (!File.Exists(file)) return null;
            string[] lines = File.ReadAllLines(file);
            Type type = FindType(lines[0].Trim());
            if (type == null || !asked.IsAssignableFrom(type)) return null;
            ScriptableObject asset = ScriptableObject.CreateInstance(type);
            asset.name = Path.GetFileName(path);
            using (var json = System.Text.Json.JsonDocument.Parse(string.Join("\n", lines, 1, lines.Length - 1)))
                Fill(asset, json.RootElement);
            return asset;
        }

        private static void Fill(object target, System.Text.Json.JsonElement json)
        {
            const System.Reflection.BindingFlags fields = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
            foreach (System.Text.Json.JsonProperty property in json.EnumerateObject())
            {
                System.Reflection.FieldInfo field = null;
                for (Type t = target.GetType(); t != null && field == null; t = t.BaseType) field = t.GetField(property.Name, fields);
                if (field != null) field.SetValue(target, Value(field.FieldType, property.Value));
            }
        }

        private static object Value(Type type, System.Text.Json.JsonElement json)
        {
            if (json.ValueKind == System.Text.Json.JsonValueKind.Null) return null;
            if (type == typeof(string)) return json.GetString();
            if (type == typeof(bool)) return json.GetBoolean();
            if (type.IsEnum) return Enum.ToObject(type, json.GetInt64());
            if (type.IsPrimitive) return Convert.ChangeType(json.GetDouble(), type, System.Globalization.CultureInfo.InvariantCulture);
            if (type.IsArray || typeof(System.Collections.IList).IsAssignableFrom(type))
            {
                Type item = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(item));
                foreach (System.Text.Json.JsonElement e in json.EnumerateArray()) list.Add(Value(item, e));
                if (!type.IsArray) return list;
                Array array = Array.CreateInstance(item, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            object value = Activator.CreateInstance(type, true);
            Fill(value, json);
            return value;
        }

        private static Type FindType(string fullName)
        {
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(fullName);
                if (type != null) return type;
            }
            return null;
        }
    }
}
