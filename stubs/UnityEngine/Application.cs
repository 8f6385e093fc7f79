// Stand-in for the Unity engine: Application (fixed version, reachable network, Android-like platform) and its enums.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        WebGLPlayer = 17
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
        Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian,
        Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
        Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
        ChineseTraditional, Unknown, Hungarian = 18
    }

    public static class Application
    {
        /// <summary>Stand-in only: what version answers (tests may change it).</summary>
        public static string StandInVersion = "1.0.0";
        /// <summary>Stand-in only: what internetReachability answers (tests may go offline).</summary>
        public static NetworkReachability StandInReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>Stand-in only: what platform answers.</summary>
        public static RuntimePlatform StandInPlatform = RuntimePlatform.Android;

        public static string version { get { return StandInVersion; } }
        public static NetworkReachability internetReachability { get { return StandInReachability; } }
        public static RuntimePlatform platform { get { return StandInPlatform; } }
        /// <summary>
        /// Always false in this stub; Unity gives true when the game runs inside the editor.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return StandInPlatform == RuntimePlatform.Android || StandInPlatform == RuntimePlatform.IPhonePlayer; } }
        public static bool isConsolePlatform { get { return false; } }
        public static string identifier { get { return "com.standin.detective"; } }
        /// <summary>
        /// Always English in this stub, whatever the machine is set to; Unity reports the device's
        /// language.
        /// </summary>
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static int targetFrameRate { get; set; }

        /// <summary>GAME_DATA_PATH when set (read each time), else a folder under the local application data.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DetectiveGameStandIn");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "Assets", "StreamingAssets"); } }

        /// <summary>
        /// Only logs the URL in this stub; Unity opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
        /// <summary>
        /// Only logs in this stub; Unity closes the running player.
        /// </summary>
        public static void Quit() { Debug.Log("Application.Quit"); }
    }
}
