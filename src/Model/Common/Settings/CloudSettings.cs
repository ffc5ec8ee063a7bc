/*
 * Implements ISettings by passing each call straight to the static CloudStorage with the same
 * arguments, holding no state of its own. Missing keys, defaults, and when written values persist
 * are all decided by CloudStorage, so swapping this class for another ISettings changes only where
 * data is kept.
 */
using Assets.Dependencies.Storages;

namespace Assets.Model.Common.Settings
{
    public class CloudSettings : ISettings
    {
        public bool IsExist(string key)
        {
            return CloudStorage.IsExist(key);
        }

        public string GetString(string key)
        {
            return CloudStorage.GetString(key);
        }

        public float GetFloat(string key)
        {
            return CloudStorage.GetFloat(key);
        }

        public int GetInt(string key)
        {
            return CloudStorage.GetInt(key);
        }

        public void SetString(string key, string value)
        {
            CloudStorage.SetString(key, value);
        }

        public void SetFloat(string key, float value)
        {
            CloudStorage.SetFloat(key, value);
        }

        public void SetInt(string key, int value)
        {
            CloudStorage.SetInt(key, value);
        }

        public void DeleteAll()
        {
            CloudStorage.DeleteAll();
        }

        public void DeleteKey(string key)
        {
            CloudStorage.DeleteKey(key);
        }

        public void Save()
        {
            CloudStorage.Save();
        }
    }
}
