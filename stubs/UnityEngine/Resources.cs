// Stands in for UnityEngine.Resources: prefabs are text files of component type names, ScriptableObject assets are a type name and JSON fields, data files are read as text, art is a blank placeholder.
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
            Object o = type == typeof(Material) ? new Material(Shader.Find("")) : (Object)Activator.CreateInstance(type, true);
            o.name = Path.GetFileName(path);
            return o;
        }

        private static string DataFile(string path)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            if (!Directory.Exists(dir)) return null;
            foreach (string file in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
                if (Path.GetExtension(file) != ".prefab") return file;
            return null;
        }

        private static GameObject LoadPrefab(string path)
        {
            GameObject prefab;
            if (_prefabs.TryGetValue(path, out prefab) && prefab) return prefab;
            string file = Path.Combine(Root, path + ".prefab");
            if (!File.Exists(file)) return null;
            prefab = new GameObject(Path.GetFileName(path), true);
            foreach (string line in File.ReadAllLines(file))
            {
                string typeName = line.Trim();
                if (typeName.Length == 0) continue;
                Type type = FindType(typeName);
                if (type == null) Debug.LogWarning("The referenced script (" + typeName + ") on prefab " + path + " is missing!");
                else prefab.AddComponent(type);
            }
            _prefabs[path] = prefab;
            return prefab;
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
