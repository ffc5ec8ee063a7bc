// Stands in for UnityEngine.Application, Time, Screen, SystemInfo and Caching: the player's state and the machine it runs on.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        public static bool isPlaying { get { return true; } }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
        internal static int loadedLevel;

        /// <summary>
        /// A folder beside the program, created on each read, where Unity gives a per-platform user
        /// data folder.
        /// </summary>
        public static string persistentDataPath { get { return Folder("PersistentData"); } }
        public static string temporaryCachePath { get { return Folder("Cache"); } }

        private static string Folder(string name)
        {
            string path = Path.Combine(AppContext.BaseDirectory, name);
            Directory.CreateDirectory(path);
            return path;
        }

        // There is no browser: the address is logged.
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        public static void LoadLevel(int index) { PlayerLoop.pendingLevel = index; }

        public static AsyncOperation LoadLevelAsync(int index)
        {
            PlayerLoop.pendingLevel = index;
            PlayerLoop.pendingOperation = new AsyncOperation();
            return PlayerLoop.pendingOperation;
        }

        public static void Quit() { PlayerLoop.QuitRequested = true; }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get { return PlayerLoop.RealTime; } }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        internal static void Advance(float unscaled)
        {
            unscaledDeltaTime = unscaled;
            deltaTime = unscaled * timeScale;
            time += deltaTime;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1280 by 720, where Unity gives the real window or screen size.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// The memory the .NET collector may use, in megabytes, which can be less than the
        /// machine's RAM that Unity reports.
        /// </summary>
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }

        // There is no graphics device.
        public static int graphicsMemorySize { get { return 0; } }

        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static string deviceModel { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }

        public static string deviceUniqueIdentifier
        {
            get
            {
                string id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
                return Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(id))).ToLowerInvariant();
            }
        }
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public static class Caching
    {
        public static bool IsVersionCached(string url, int version) { return File.Exists(WWW.CacheFile(url, version)); }
    }
}
