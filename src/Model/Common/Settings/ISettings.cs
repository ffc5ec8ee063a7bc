namespace Assets.Model.Common.Settings
{
    /// <summary>
    /// A key-value store of settings, kept on the device or in the cloud.
    /// </summary>
    public interface ISettings
    {
        bool IsExist(string key);
        string GetString(string key);
        float GetFloat(string key);
        int GetInt(string key);
        void SetString(string key, string value);
        void SetFloat(string key, float value);
        void SetInt(string key, int value);
        void DeleteAll();
        void DeleteKey(string key);
        void Save();
    }
}
