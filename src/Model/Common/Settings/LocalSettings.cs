/*
 * Implements ISettings as a thin pass-through to Unity's PlayerPrefs, so every read and write goes
 * to the device's local key-value store. Reading a missing key returns the PlayerPrefs defaults
 * (0, 0f or an empty string) instead of failing. Callers therefore treat 0 as "not set". Save asks
 * PlayerPrefs to write pending changes to disk, and SettingsManager calls it after each Set.
 */
namespace Assets.Model.Common.Settings
{
    public class LocalSettings : ISettings
    {
        public bool IsExist(string key)
        {
            return UnityEngine.PlayerPrefs.HasKey(key);
        }

        public string GetString(string key)
        {
            return UnityEngine.PlayerPrefs.GetString(key);
        }

        public float GetFloat(string key)
        {
            return UnityEngine.PlayerPrefs.GetFloat(key);
        }

        public int GetInt(string key)
        {
            return UnityEngine.PlayerPrefs.GetInt(key);
        }

        public void SetString(string key, string value)
        {
            UnityEngine.PlayerPrefs.SetString(key, value);
        }

        public void SetFloat(string key, float value)
        {
            UnityEngine.PlayerPrefs.SetFloat(key, value);
        }

        public void SetInt(string key, int value)
        {
            UnityEngine.PlayerPrefs.SetInt(key, value);
        }

        public void DeleteAll()
        {
            UnityEngine.PlayerPrefs.DeleteAll();
        }

        public void DeleteKey(string key)
        {
            UnityEngine.PlayerPrefs.DeleteKey(key);
        }

        public void Save()
        {
            UnityEngine.PlayerPrefs.Save();
        }
    }
}
