// Stand-in for Unity's engine: Application (paths, platform, language, quit, log event).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        OSXWebPlayer = 3,
        OSXDashboardPlayer = 4,
        WindowsWebPlayer = 5,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        Japanese = 22,
        Korean = 23,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;

        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static string identifier { get; set; } = "com.example.game";

        public static string version { get; set; } = "1.0";

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static string persistentDataPath
        {
            get
            {
                // The path comes from GAME_DATA_PATH or the temp folder and is created on each
                // read; Unity gives a fixed per-platform folder for the app.
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Path.GetTempPath(), "game-data");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
        }

        public static void Quit()
        {
            // Only Engine.quitRequested is set here; Unity's Quit shuts the player down.
            Engine.quitRequested = true;
        }

        public static void OpenURL(string url)
        {
            // The URL is only logged; Unity hands it to the system to open.
            Debug.Log("Application.OpenURL: " + url);
        }

        internal static bool HasLogListener
        {
            get { return logMessageReceived != null; }
        }

        internal static void ResetSettings()
        {
            platform = RuntimePlatform.Android;
            systemLanguage = SystemLanguage.English;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Screen.orientation = ScreenOrientation.Portrait;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null)
            {
                handler(condition, stackTrace, type);
            }
        }
    }
}
