// Stands in for UnityEngine.WWW: a real HTTP download in the background, read when isDone.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        private static readonly HttpClient _client = new HttpClient();
        private volatile bool _done;
        private byte[] _bytes;
        private string _error;

        private WWW() { }

        public bool isDone { get { return _done; } }
        /// <summary>
        /// Reports 0 until the download ends and 1 after, unlike Unity, which gives fractional
        /// progress while downloading.
        /// </summary>
        public float progress { get { return _done ? 1f : 0f; } }
        public string error { get { return _done ? _error : null; } }

        public AssetBundle assetBundle
        {
            get { return _done && _error == null ? new AssetBundle { data = _bytes } : null; }
        }

        // The download is kept under Application.temporaryCachePath, one file per url and version.
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            WWW www = new WWW();
            string cache = CacheFile(url, version);
            if (File.Exists(cache))
            {
                www._bytes = File.ReadAllBytes(cache);
                www._done = true;
                return www;
            }
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage response = await _client.GetAsync(url))
                    {
                        byte[] bytes = await response.Content.ReadAsByteArrayAsync();
                        if (response.IsSuccessStatusCode)
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(cache));
                            File.WriteAllBytes(cache, bytes);
                            www._bytes = bytes;
                        }
                        else www._error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
                catch (Exception e)
                {
                    www._error = e.Message;
                }
                www._done = true;
            });
            return www;
        }

        internal static string CacheFile(string url, int version)
        {
            string key = Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(url)));
            return Path.Combine(Application.temporaryCachePath, "Bundles", key + "_" + version);
        }

        /// <summary>
        /// Only drops the bytes: a running download still finishes and writes its cache file,
        /// unlike Unity, where Dispose aborts it.
        /// </summary>
        public void Dispose() { _bytes = null; }
    }
}
