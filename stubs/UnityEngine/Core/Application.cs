// Stand-in for the Unity engine's Application: paths, platform, version, reachability, log callbacks, quit.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        IPhonePlayer = 8, Android = 11,
    }
    public enum NetworkReachability { NotReachable = 0, ReachableViaLocalAreaNetwork = 2 }
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum SystemLanguage
    {
        Chinese = 6, Danish = 8,
        Dutch = 9, English = 10, French = 14, German = 15,
        Italian = 21, Japanese = 22, Korean = 23,
        Polish = 27, Portuguese = 28, Russian = 30,
        Spanish = 34, Swedish = 35, Thai = 36, ChineseSimplified = 40,
        ChineseTraditional = 41,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        static string persistentPath = Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");
        static RuntimePlatform currentPlatform = RuntimePlatform.Android;
        static NetworkReachability reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        static SystemLanguage language = SystemLanguage.English;

        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        /// <summary>Stand-in API: sets the folder returned by persistentDataPath (PlayerPrefs live there too).</summary>
        public static void SetPersistentDataPath(string path) { persistentPath = path; PlayerPrefs.Reload(); }
        /// <summary>Stand-in API: sets the reachability the game sees (default local network).</summary>
        public static void SetInternetReachability(NetworkReachability r) => reachability = r;

        public static string persistentDataPath { get { Directory.CreateDirectory(persistentPath); return persistentPath; } }
        internal static string PersistentPathRaw => persistentPath;
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        /// <summary>
        /// The platform is fixed at Android and the system language at English here, where Unity
        /// reports those of the device the player runs on.
        /// </summary>
        public static RuntimePlatform platform => currentPlatform;
        public static string version { get; set; } = "1.0.0";
        public static string identifier { get; set; } = "com.game.standin";
        public static NetworkReachability internetReachability => reachability;
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage => language;
        /// <summary>
        /// Both read false here, while Unity's genuine reads true for a build that has not been
        /// altered.
        /// </summary>
        public static bool genuineCheckAvailable => false;
        public static bool genuine => false;

        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback callback) => false;

        public static void Quit() => EngineLoop.Quit();
        internal static void RaiseQuitting()
        {
            try { quitting?.Invoke(); } catch (Exception e) { Engine.ReportException(e); }
        }
        /// <summary>
        /// Only logs the address here, where Unity opens it in the device's browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var a = logMessageReceived;
            if (a == null || inLog) return;
            inLog = true;
            try { a(condition, stackTrace, type); }
            catch (Exception e) { Console.WriteLine("Exception in log callback: " + e); }
            finally { inLog = false; }
        }
        [ThreadStatic] static bool inLog;
    }
}
