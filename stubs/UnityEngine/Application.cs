// Stand-in for UnityEngine.Application (paths under ./UnityData, platform facts, URL/quit/level requests) and its enums.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { English = 10, Unknown = 42 }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        static string Dir(string sub)
        {
            // Folders sit under ./UnityData in the working directory and are created on each read,
            // unlike Unity's fixed per-platform locations.
            string d = Path.Combine(Directory.GetCurrentDirectory(), "UnityData", sub);
            Directory.CreateDirectory(d);
            return d.Replace('\\', '/');
        }
        public static string dataPath { get { return Dir("Data"); } }
        public static string persistentDataPath { get { return Dir("Persistent"); } }
        public static string streamingAssetsPath { get { return Dir("Data/StreamingAssets"); } }
        public static string temporaryCachePath { get { return Dir("Cache"); } }
        /// <summary>
        /// Always LinuxPlayer whatever the host system, where Unity reports the platform actually
        /// running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isMobilePlatform { get { return false; } }
        public static bool isConsolePlatform { get { return false; } }
        public static bool isFocused { get { return true; } }
        public static string version { get { return "1.0"; } }
        public static string unityVersion { get { return "2019.4.0f1"; } }
        public static string productName { get { return "ARDI"; } }
        public static string companyName { get { return "Optrix"; } }
        public static string identifier { get { return "com.optrix.ardi"; } }
        public static string absoluteURL { get { return ""; } }
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        static bool s_InLog;
        internal static void RaiseLog(string c, string st, LogType t)
        {
            if (s_InLog || logMessageReceived == null) return;
            s_InLog = true;
            try { logMessageReceived(c, st, t); } catch (Exception) { } finally { s_InLog = false; }
        }

        /// <summary>
        /// Only logs the URL; Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
        public static void Quit() { Debug.Log("Application.Quit"); EngineHost.QuitRequested = true; }
        /// <summary>
        /// The exit code is dropped here; Unity passes it to the process exit.
        /// </summary>
        public static void Quit(int exitCode) { Quit(); }
        /// <summary>
        /// Only logs the name and writes no image, while Unity saves a PNG of the screen.
        /// </summary>
        public static void CaptureScreenshot(string filename) { Debug.Log("CaptureScreenshot: " + filename); }
        public static void CaptureScreenshot(string filename, int superSize) { CaptureScreenshot(filename); }

        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
        public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(index); }
        public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }
        public static int loadedLevel { get { return SceneManagement.SceneManager.GetActiveScene().buildIndex; } }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return Environment.MachineName.GetHashCode().ToString("x8"); } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string deviceModel { get { return "PC"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static int systemMemorySize { get { return 8192; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static bool supportsGyroscope { get { return false; } }
        public static bool supportsAccelerometer { get { return false; } }
    }
}
