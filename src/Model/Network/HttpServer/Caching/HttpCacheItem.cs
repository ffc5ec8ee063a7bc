/*
 * Stores one HTTP response body in a file and keeps its content type and charset in memory, so a
 * later request for the same URL can be answered from disk. HttpCmd writes an item after a
 * download and reads it back into a new response when UseHttpCache is on and SavedToFile is set.
 */
namespace Assets.Model.Network.HttpServer.Caching
{
    using System;
    using System.IO;
    using Utils;

    public class HttpCacheItem
    {
        public string ContentType;

        public string Charset;

        // Indicates whether the cache file is saved to disk
        public bool SavedToFile;
        
        public HttpCacheItem(string url, string dataFilePath)
        {
            Url = url;
            DataFilePath = dataFilePath;
        }

        // Cache identification
        public string Url { get; private set; }
        public string DataFilePath { get; private set; }

        public void Write(HttpResponse response)
        {
            // FileMode.Create overwrites any body saved earlier for this item.
            using (var stream = new FileStream(DataFilePath, FileMode.Create, FileAccess.Write))
            {
                stream.Write(response.HttpData, 0, response.HttpData.Length);
            }

            ContentType = response.HttpContentType;
            Charset = response.HttpCharset;
            // Set last, so if the file write above throws, the item is not reported as cached.
            SavedToFile = true;
        }

        public void Read(HttpResponse response)
        {
            if (!File.Exists(DataFilePath))
            {
                throw new InvalidOperationException("Cached file was not found");
            }

            var data = StreamUtils.ReadFromFile(DataFilePath);
            response.InitHttpOnOkFromCache(this, data);
        }

        public void Delete()
        {
            if (!string.IsNullOrEmpty(DataFilePath)) File.Delete(DataFilePath);
        }
    }
}
