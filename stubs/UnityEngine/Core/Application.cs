// Stand-in for the Unity engine's Application: paths, platform, version, reachability, log callbacks, quit.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20,
        PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32, Lumin = 33, Stadia = 34
    }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8,
        Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17,
        Hugarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25,
        Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33,
        Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40,
        ChineseTraditional = 41, Unknown = 42, Hungarian = 18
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
        public static RuntimePlatform platform => currentPlatform;
        public static string version { get; set; } = "1.0.0";
        public static string identifier { get; set; } = "com.game.standin";
        public static NetworkReachability internetReachability => reachability;
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage => language;
        public static bool genuineCheckAvailable => false;
        public static bool genuine => false;

        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback callback) => false;

        public static void Quit() => EngineLoop.Quit();
        public static void Quit(int exitCode) => EngineLoop.Quit();
        internal static void RaiseQuitting()
        {
            try { quitting?.Invoke(); } catch (Exception e) { Engine.ReportException(e); }
        }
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
