// Stand-in for UnityEngine.Application: the build's paths, version and platform, quitting, and URLs.
// dataPath is the build output folder, which holds StreamingAssets/ and Resources/. persistentDataPath
// and temporaryCachePath follow the BREAKFAST_DATA_DIR environment variable, else a per-user folder.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        LinuxPlayer = 13
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        French = 14,
        German = 15,
        Japanese = 22,
        Korean = 23,
        Spanish = 34,
        Unknown = 42
    }

    public static class Application
    {
        public const string DataDirVariable = "BREAKFAST_DATA_DIR";

        public static string companyName => "SOLVIRA";

        public static string productName => "BreakFast";

        /// <summary>
        /// Settable in this stub, unlike Unity, where version is read-only and comes from the
        /// build's player settings.
        /// </summary>
        public static string version { get; set; } = "1.0.0";

        public static string unityVersion => "2021.3.0f1";

        /// <summary>
        /// Always LinuxPlayer in this stub, whatever system the process runs on, unlike Unity,
        /// which reports the platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        public static bool isPlaying => true;

        public static bool isEditor => false;

        public static bool isBatchMode => Array.IndexOf(Environment.GetCommandLineArgs(), "-batchmode") >= 0;

        public static bool isFocused { get; internal set; } = true;

        public static bool runInBackground { get; set; } = true;

        public static int targetFrameRate { get; set; } = -1;

        public static string absoluteURL => string.Empty;

        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');

        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static string persistentDataPath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable(DataDirVariable);
                if (string.IsNullOrEmpty(dir))
                {
                    var config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                    if (string.IsNullOrEmpty(config))
                        config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
                    dir = Path.Combine(config, "unity3d", companyName, productName);
                }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string temporaryCachePath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable(DataDirVariable);
                dir = string.IsNullOrEmpty(dir)
                    ? Path.Combine(Path.GetTempPath(), companyName, productName)
                    : Path.Combine(dir, "Temp");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                // Only these seven languages are recognised here, and every other culture gives
                // Unknown, unlike Unity, which maps many more system languages.
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "ja": return SystemLanguage.Japanese;
                    case "en": return SystemLanguage.English;
                    case "zh": return SystemLanguage.Chinese;
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "ko": return SystemLanguage.Korean;
                    case "es": return SystemLanguage.Spanish;
                    default: return SystemLanguage.Unknown;
                }
            }
        }

        public static event Action<string> deepLinkActivated;

        public static event Action quitting;

        public static event Func<bool> wantsToQuit;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        // There is no browser to open here: the URL is logged.
        public static void OpenURL(string url)
        {
            Debug.Log($"Application.OpenURL: {url}");
            OpenedUrls.Add(url);
        }

        // The URLs OpenURL was given, newest last (the stand-in's record of what would have opened).
        public static System.Collections.Generic.List<string> OpenedUrls { get; } = new System.Collections.Generic.List<string>();

        public static void Quit() => EngineLoop.RequestQuit();

        /// <summary>
        /// The exit code is ignored here, unlike Unity, where it becomes the process's exit code.
        /// </summary>
        public static void Quit(int exitCode) => EngineLoop.RequestQuit();

        public static void CancelQuit() => EngineLoop.CancelQuit();

        internal static bool AllowQuit()
        {
            if (wantsToQuit == null) return true;
            foreach (Func<bool> f in wantsToQuit.GetInvocationList())
            {
                if (!f()) return false;
            }
            return true;
        }

        internal static void RaiseQuitting() => quitting?.Invoke();

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        internal static void RaiseDeepLink(string url) => deepLinkActivated?.Invoke(url);
    }
}
