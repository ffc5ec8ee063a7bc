using System.Collections.Generic;
using UnityEngine;

namespace Assets.Dependencies.Storages
{
    /// <summary>
    /// The key-value store that the device backs up to its cloud account. This platform has no
    /// such account, so the values stay in PlayerPrefs, each key prefixed so that they are apart
    /// from the local settings.
    /// </summary>
    public static class CloudStorage
    {
        private const string Prefix = "CloudStorage.";
        private const string KeysKey = Prefix + "Keys";

        private static readonly HashSet<string> Keys = new HashSet<string>();

        public static void Init()
        {
            Keys.Clear();
            foreach (var key in PlayerPrefs.GetString(KeysKey).Split('\n'))
            {
                if (key.Length > 0)
                    Keys.Add(key);
            }
        }

        public static bool IsExist(string key)
        {
            return PlayerPrefs.HasKey(Prefix + key);
        }

        public static string GetString(string key)
        {
            return PlayerPrefs.GetString(Prefix + key);
        }

        public static float GetFloat(string key)
        {
            return PlayerPrefs.GetFloat(Prefix + key);
        }

        public static int GetInt(string key)
        {
            return PlayerPrefs.GetInt(Prefix + key);
        }

        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(Prefix + key, value);
            AddKey(key);
        }

        public static void SetFloat(string key, float value)
        {
            PlayerPrefs.SetFloat(Prefix + key, value);
            AddKey(key);
        }

        public static void SetInt(string key, int value)
        {
            PlayerPrefs.SetInt(Prefix + key, value);
            AddKey(key);
        }

        public static void DeleteKey(string key)
        {
            PlayerPrefs.DeleteKey(Prefix + key);
            if (Keys.Remove(key))
                SaveKeys();
        }

        /// <summary>
        /// Deletes the cloud values only; the local settings stay.
        /// </summary>
        public static void DeleteAll()
        {
            foreach (var key in Keys)
            {
                PlayerPrefs.DeleteKey(Prefix + key);
            }
            Keys.Clear();
            SaveKeys();
        }

        public static void Save()
        {
            PlayerPrefs.Save();
        }

        private static void AddKey(string key)
        {
            if (Keys.Add(key))
                SaveKeys();
        }

        private static void SaveKeys()
        {
            PlayerPrefs.SetString(KeysKey, string.Join("\n", Keys));
        }
    }
}
