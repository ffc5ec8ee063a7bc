namespace Assets.Model.Gameplay.Login
{
    using Assets.Model.Common.Logging;
    using Assets.Dependencies.Logging;
    using Serialization;
    using Static;
    using UnityEngine;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using External.Decompression.Zlib;

    public class StaticDataCache
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly System.Text.Encoding Encoding = System.Text.Encoding.UTF8;

        private const int MaxNumberOfItems = 10;
        private const string InfoFileName = "static.dat";
        private const string DataFileNameFormat = "static-{0}.dat";

        private readonly string _path;
        private readonly int _clientVersion;
        private Info _info;

        public StaticDataCache()
        {
            _path = Application.persistentDataPath + "/";
            _clientVersion = int.Parse(AppModel.Settings.GameServer.Credentials.ClientVersion);

            Log.Info("Path: " + _path);

            LoadInfo();
            DeleteOldVersions();
        }

        public string[] GetKnownHashes()
        {            
            var result = _info.Items.Select(i => i.Hash).ToArray();
            Log.InfoFormat("Get known hashes: {0}", result.ToJsonStr());
            return result;
        }

        public StaticData Load(string hash)
        {
            Item item = _info.Items.Find(i => i.Hash == hash);
            if (item == null)
            {
                throw new ApplicationException("Hash has not been found: \"" + hash + "\"");
            }

            string fileName = item.FileName;
            string path = _path + fileName;

            try
            {
                string jsonString;

                using (var file = File.Open(path, FileMode.Open))
                using (var decompressor = new GZipStream(file, CompressionMode.Decompress))
                using (var reader = new StreamReader(decompressor, Encoding))
                {
                    jsonString = reader.ReadToEnd();
                }

                StaticData result = jsonString.FromJsonStr<StaticData>();

                Log.InfoFormat(
                    "Loaded static data: {0} ({1:0.##}KCh, \"{2}\")",
                    fileName, 
                    jsonString.Length / 1024.0, 
                    hash);

                try
                {
                    item.LastAccessTime = DateTime.UtcNow;
                    this.SaveInfo(_info);
                }
                catch (Exception)
                {
                }
                
                return result;
            }
            catch (Exception e)
            {
                Log.Error(
                    string.Format("Error on loading static data: {0} (\"{1}\")", fileName, hash),
                    e);

                try
                {
                    DeleteFile(path);
                    _info.Items.Remove(item);
                    SaveInfo(_info);
                }
                catch (Exception)
                {
                }

                throw;
            }
        }

        public void Save(string hash, StaticData data)
        {  
            DateTime time = DateTime.UtcNow;
            string fileName = string.Format(DataFileNameFormat, time.Ticks);
            string path = _path + fileName;

            try
            {
                using (var file = File.Open(path, FileMode.Create))
                using (var compressor = new GZipStream(file, CompressionMode.Compress))
                using (var writer = new StreamWriter(compressor, Encoding))
                {
                    string jsonString = data.ToJsonStr();
                    writer.Write(jsonString);

                    Log.InfoFormat(
                        "Saved static data: {0} ({1:0.##}KCh, \"{2}\")", 
                        fileName, 
                        jsonString.Length / 1024.0,
                        hash);
                }

                var newInfo = new Info { Items = new List<Item>(_info.Items) };

                if (newInfo.Items.Count >= MaxNumberOfItems)
                {
                    Log.InfoFormat("Shrinking to {0} items", MaxNumberOfItems);

                    newInfo.Items.Sort((l, r) => r.LastAccessTime.CompareTo(l.LastAccessTime));

                    while (newInfo.Items.Count >= MaxNumberOfItems)
                    {
                        int oldIndex = newInfo.Items.Count - 1;
                        Item oldItem = newInfo.Items[oldIndex];
                        newInfo.Items.RemoveAt(oldIndex);

                        Log.InfoFormat(
                            "Removed item: {0} (\"{1}\", created at {2}, last time accessed at {3})",
                            oldItem.FileName,
                            oldItem.Hash,
                            oldItem.CreationTime,
                            oldItem.LastAccessTime);

                        DeleteFile(_path + oldItem.FileName);
                    }
                }

                var newItem = new Item
                    { FileName = fileName, Hash = hash, CreationTime = time, LastAccessTime = time, ClientVersion = this._clientVersion };

                newInfo.Items.Add(newItem);
                this.SaveInfo(newInfo);
                _info = newInfo;
            }
            catch (Exception e)
            {
                Log.Error(
                    string.Format("Error on saving static data: {0} (\"{1}\")", fileName, hash),
                    e);

                DeleteFile(path);
            }
        }

        private void DeleteOldVersions()
        {
            for (int i = _info.Items.Count - 1; i >= 0; i--)
            {
                Item item = _info.Items[i];

                if (item.ClientVersion >= _clientVersion)
                {
                    continue;
                }
                _info.Items.RemoveAt(i);
                DeleteFile(_path + item.FileName);

                Log.InfoFormat("Deleted file with old version. [Name: {0}, Version: {1}]", item.FileName, item.ClientVersion);
            }
        }

        private void LoadInfo()
        {
            try
            {
                if (!File.Exists(_path + InfoFileName))
                {
                    Log.Info("Initialize info");
                    this.CreateInfo();
                    return;
                }
                
                string jsonString = File.ReadAllText(_path + InfoFileName, Encoding);
                _info = jsonString.FromJsonStr<Info>();

                Log.InfoFormat("Loaded info: {0} items", _info.Items.Count);
            }
            catch (Exception e)
            {
                Log.Error("Unable to load info, empty info will be used", e);
                this.CreateInfo();
            }
        }

        private void SaveInfo(Info info)
        {
            try
            {
                File.WriteAllText(_path + InfoFileName, info.ToJsonStr(), Encoding);

                Log.InfoFormat("Saved info: {0} items", info.Items.Count);
            }
            catch (Exception e)
            {
                Log.Error("Unable to save info, changes will not be applied", e);
                throw;
            }
        }

        private void CreateInfo()
        {
            _info = new Info { Items = new List<Item>() };
        }

        private static void DeleteFile(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception e)
            {
                Log.Warn("Unable to delete file: " + path, e);
            }
        }

        private class Item
        {
            [Json("n")]
            public string FileName;

            [Json("h")]
            public string Hash;

            [Json("v")]
            public int ClientVersion;
         
            [Json("c")]
            public DateTime CreationTime;

            [Json("a")]
            public DateTime LastAccessTime;
        }

        private class Info
        {
            [Json("l")]
            public List<Item> Items;
        }
    }
}
