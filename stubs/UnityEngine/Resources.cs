// Stands in for UnityEngine.Resources: prefabs are text files of component type names, data files are read as text, art is a blank placeholder.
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
