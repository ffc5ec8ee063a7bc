/*
 * Keeps a small on-disk cache of static game data, one gzip-compressed JSON file per version plus
 * an index file that lists each file with its hash, client version and creation and access times.
 * The constructor loads the index and drops entries written by older client versions.
 * GetKnownHashes reports which versions are on disk. Load reads one version by hash, and Save
 * writes a new one and evicts the least recently accessed entries. The index is held in memory in
 * _info and written back to disk through SaveInfo after each change that should persist.
 */
using System;
using System.IO;
using System.Linq;
using Assets.Model.Common.Logging;
using Assets.Model.Base.Gameplay.Static;
using UnityEngine;
using Zlib;
using LsE = System.Text;
using LsG = System.Collections.Generic;
using LsJson = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Login
{
    public class StaticDataCache
    {
        #region Private fields

        /// <summary>
        /// Logger named after the declaring type, found through reflection so the line needs no
        /// type name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The max number of items to store in cache
        /// </summary>
        private const int MaxNumberOfItems = 10;

        /// <summary>
        /// Name of file that stores information about other stored versions of the static data
        /// </summary>
        private const string InfoFileName = "static.dat";

        /// <summary>
        /// Format for file names of the stored static data
        /// </summary>
        private const string DataFileNameFormat = "static-{0}.dat";

        /// <summary>
        /// Encoding type
        /// </summary>
        private static readonly LsE.Encoding Encoding = LsE.Encoding.UTF8;

        /// <summary>
        /// Path to the storage
        /// </summary>
        private readonly string _path;

        /// <summary>
        /// Client version
        /// </summary>
        private readonly int _clientVersion;

        /// <summary>
        /// One index entry, pointing at a data file that sits in the same directory as the index.
        /// </summary>
        private class Item
        {
            [LsJson("n")]
            public string FileName;

            [LsJson("h")]
            public string Hash;

            /// <summary>
            /// Compared with the running client's version in DeleteOldVersions; entries with a
            /// lower value are dropped at startup.
            /// </summary>
            [LsJson("v")]
            public int ClientVersion;

            [LsJson("c")]
            public DateTime CreationTime;

            /// <summary>
            /// Ordering key for eviction; it is set on save and refreshed on each successful Load.
            /// </summary>
            [LsJson("a")]
            public DateTime LastAccessTime;
        }

        private class Info
        {
            [LsJson("l")]
            public LsG.List<Item> Items;
        }

        /// <summary>
        /// In-memory index. Save replaces it as a whole, while Load and DeleteOldVersions change
        /// its list in place.
        /// </summary>
        private Info _info;

        #endregion // Private fields

        #region Ctor

        /// <summary>
        /// int.Parse throws if the configured client version is not an integer, so construction
        /// fails in that case.
        /// </summary>
        public StaticDataCache()
        {
            // Every file name is appended straight to this path, hence the trailing slash.
            _path = Application.persistentDataPath + "/";
            //create client version as integer
            _clientVersion = int.Parse(AppModel.Settings.GameServer.Credentials.ClientVersion);
            Log.Info("Path: " + _path);
            // Must run before DeleteOldVersions, which reads _info; a missing or unreadable index
            // becomes an empty one. The removals DeleteOldVersions makes reach the index file only
            // at the next SaveInfo.
            LoadInfo();
            //delete all old static data, to avoid load old data version
            DeleteOldVersions();
        }

        #endregion // Ctor

        #region public methods

        /// <summary>
        /// Reads the hashes of the known versions
        /// </summary>
        public string[] GetKnownHashes()
        {
            // Hashes come back in index order.
            var result = _info.Items.Select(i => i.Hash).ToArray();

            Log.InfoFormat("Get known hashes: {0}", result.ToJsonStr());

            return result;
        }

        /// <summary>
        /// Inits static data from disk
        /// </summary>
        /// <param name="hash">The data hash to identify</param>
        public StaticData Load(string hash)
        {
            // Find returns the first entry whose hash is equal; an unknown hash throws before any
            // file is touched.
            var item = _info.Items.Find(i => i.Hash == hash);
            if (null == item)
                throw new ApplicationException("Hash has not been found: \"" + hash + '\"');

            var fileName = item.FileName;
            var fullPath = _path + fileName;
            try
            {
                string content;

                // File, then gzip decompression, then a UTF-8 reader; the using blocks dispose
                // them innermost first.
                using (
                    var fileStream = File.Open(fullPath, FileMode.Open))
                {
                    using (var gzipStream = new GZipStream(fileStream, CompressionMode.Decompress))
                    {
                        using (var stream = new StreamReader(gzipStream, Encoding))
                        {
                            content = stream.ReadToEnd();
                        }
                    }
                }

                var result = content.FromJsonStr<StaticData>();

                // The size logged is the character count divided by 1024, so 2560 characters logs
                // as 2.5.
                Log.InfoFormat("Loaded static data: {0} ({1:0.##}KCh, \"{2}\")", fileName, content.Length / 1024.0, hash);

                // Update last access time, no exceptions expected
                try
                {
                    // A failure here is swallowed so the data already read is still returned; the
                    // in-memory time stays updated even if writing the index fails.
                    item.LastAccessTime = DateTime.UtcNow;
                    SaveInfo(_info);
                }
                catch
                {
                    // ignored
                }

                return result;
            }
            catch (Exception exc)
            {
                // Any failure to open, decompress or parse lands here. The file and its index
                // entry are removed so the hash disappears from GetKnownHashes, and cleanup errors
                // are ignored.
                Log.Error(String.Format("Error on loading static data: {0} (\"{1}\")", fileName, hash), exc);
                // Removing inconsistent data
                try
                {
                    DeleteFile(fullPath);
                    _info.Items.Remove(item);
                    SaveInfo(_info);
                }
                catch
                {
                    // ignored
                }

                // Rethrows with the original stack so the caller still sees the load failure.
                throw;
            }
        }

        /// <summary>
        /// Caches static data
        /// </summary>
        /// <param name="hash">The data hash to identify</param>
        /// <param name="data"></param>
        public void Save(string hash, StaticData data)
        {
            // Store file time to keep data and info consistent
            var now = DateTime.UtcNow;
            // The UTC tick count makes the name, and the same value becomes the entry's creation
            // and access time.
            var fileName = String.Format(DataFileNameFormat, now.Ticks);
            var fullPath = _path + fileName;

            // Save data
            try
            {
                // FileMode.Create overwrites a file of the same name.
                using (
                    var fileStream = File.Open(fullPath, FileMode.Create))
                {
                    using (var gzipStream = new GZipStream(fileStream, CompressionMode.Compress))
                    {
                        using (var stream = new StreamWriter(gzipStream, Encoding))
                        {
                            var content = data.ToJsonStr();
                            stream.Write(content);
                            Log.InfoFormat("Saved static data: {0} ({1:0.##}KCh, \"{2}\")", fileName, content.Length / 1024.0, hash);
                        }
                    }
                }

                // Works on a copy so _info changes only after the new index has been written.
                var info = new Info {Items = new LsG.List<Item>(_info.Items)};
                if (info.Items.Count >= MaxNumberOfItems)
                {
                    Log.InfoFormat("Shrinking to {0} items", MaxNumberOfItems);

                    // Sorts newest access first, so the least recently accessed entry sits at the
                    // end. With 10 entries the loop removes one, leaving 9, and the new item
                    // brings the count back to 10.
                    info.Items.Sort((l, r) => r.LastAccessTime.CompareTo(l.LastAccessTime));
                    while (info.Items.Count >= MaxNumberOfItems)
                    {
                        var index = info.Items.Count - 1;
                        var item = info.Items[index];
                        info.Items.RemoveAt(index);
                        Log.InfoFormat("Removed item: {0} (\"{1}\", created at {2}, last time accessed at {3})",
                            item.FileName, item.Hash, item.CreationTime, item.LastAccessTime);

                        // The data file of an evicted entry is deleted right away; DeleteFile logs
                        // and swallows errors.
                        DeleteFile(_path + item.FileName);
                    }
                }

                var newItem = new Item
                {
                    FileName = fileName,
                    Hash = hash,
                    CreationTime = now,
                    LastAccessTime = now,
                    ClientVersion = _clientVersion
                };
                info.Items.Add(newItem);

                SaveInfo(info);
                _info = info;
            }
            catch (Exception exc)
            {
                // Any failure deletes the new data file, and the exception is not rethrown, so the
                // caller is not told.
                Log.Error(String.Format("Error on saving static data: {0} (\"{1}\")", fileName, hash), exc);
                DeleteFile(fullPath);
            }
        }

        #endregion // public methods

        #region private methods

        /// <summary>
        /// Delete all old versions of static data if its version is older than current version
        /// </summary>
        private void DeleteOldVersions()
        {
            // Walks backwards so RemoveAt does not shift entries that are still to be checked.
            for (var i = _info.Items.Count - 1; i >= 0; --i)
            {
                var item = _info.Items[i];
                //skip new versions
                if (item.ClientVersion >= _clientVersion) continue;

                _info.Items.RemoveAt(i);
                DeleteFile(_path + item.FileName);
                Log.InfoFormat("Deleted file with old version. [Name: {0}, Version: {1}]", item.FileName, item.ClientVersion);
            }
        }


        /// <summary>
        /// Loads the stored info
        /// </summary>
        private void LoadInfo()
        {
            try
            {
                // A missing index is not an error; an empty one is started instead.
                if (!File.Exists(_path + InfoFileName))
                {
                    Log.Info("Initialize info");
                    CreateInfo();
                    return;
                }

                var text = File.ReadAllText(_path + InfoFileName, Encoding);
                _info = text.FromJsonStr<Info>();
                Log.InfoFormat("Loaded info: {0} items", _info.Items.Count);
            }
            catch (Exception exc)
            {
                // A read or parse failure falls back to an empty index, so no stored version is
                // offered.
                Log.Error("Unable to load info, empty info will be used", exc);
                CreateInfo();
            }
        }

        /// <summary>
        /// Stores the info
        /// </summary>
        /// <param name="info"></param>
        private void SaveInfo(Info info)
        {
            try
            {
                // The whole index is rewritten as JSON on every save.
                File.WriteAllText(_path + InfoFileName, info.ToJsonStr(), Encoding);
                Log.InfoFormat("Saved info: {0} items", info.Items.Count);
            }
            catch (Exception exc)
            {
                Log.Error("Unable to save info, changes will not be applied", exc);
                // Rethrown so callers choose what to do: Load ignores it, and Save deletes the new
                // data file.
                throw;
            }
        }

        /// <summary>
        /// Inits static data cache info
        /// </summary>
        private void CreateInfo()
        {
            _info = new Info {Items = new LsG.List<Item>()};
        }

        /// <summary>
        /// Deletes the file with data
        /// </summary>
        /// <param name="path">Full path to the file</param>
        private static void DeleteFile(string path)
        {
            try
            {
                // File.Delete does not throw when the file is already gone; other errors are
                // logged below and swallowed.
                File.Delete(path);
            }
            catch (Exception exc)
            {
                Log.Warn("Unable to delete file: " + path, exc);
            }
        }

        #endregion // private methods
    }
}
