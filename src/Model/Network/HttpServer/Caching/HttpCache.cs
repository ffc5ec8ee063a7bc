/*
 * Maps cache keys to items backed by temporary files. Get returns the same item for a key,
 * creating it with a new file name on first use, and Clear calls Delete on every item before
 * emptying the map. A lock on the dictionary guards both operations.
 */
using System.Collections.Generic;
using System.IO;

namespace Assets.Model.Network.HttpServer.Caching
{
	public static class HttpCache
	{
		private static readonly Dictionary<string, HttpCacheItem> Items = new Dictionary<string, HttpCacheItem>();

		public static string TempFolderPath;

		public static HttpCacheItem Get(string key)
		{
			lock (Items)
			{
				if (Items.ContainsKey(key))
					return Items[key];

				var item = new HttpCacheItem(key, GenerateFileName(TempFolderPath));
				Items.Add(key, item);
				return item;
			}
		}

		public static void Clear()
		{
			lock (Items)
			{
				foreach (var item in Items)
					item.Value.Delete();
				Items.Clear();
			}
		}

		private static string GenerateFileName(string folder = null)
		{
			// Path.GetTempFileName creates an empty file in the system temp folder, whereas the
			// other branch only builds a random name.
			return string.IsNullOrEmpty(folder)
				? Path.GetTempFileName()
				: Path.Combine(folder, Path.GetRandomFileName() + ".tmp");
		}
	}
}
