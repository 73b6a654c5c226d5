// Stand-in for the Unity engine's UnityEngine.Application, Screen and PlayerPrefs, written for this
// project from its callers in src/. PlayerPrefs live in a file under Application.persistentDataPath
// (the environment variable UNITY_PERSISTENT_DATA_PATH may point it elsewhere).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        /// <summary>
        /// A fixed "1.0", unlike Unity, where the version comes from the project's Player Settings.
        /// </summary>
        public static string version => "1.0";
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
        public static bool isQuitting { get; private set; }
        /// <summary>The last address OpenURL was asked to open (no browser here).</summary>
        public static string openedUrl { get; private set; }

        public static string persistentDataPath
            => Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")
               ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Program");

        /// <summary>
        /// Only sets isQuitting and the process runs on, unlike Unity, where a built player shuts
        /// down.
        /// </summary>
        public static void Quit() => isQuitting = true;

        public static void OpenURL(string url) => openedUrl = url;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        static Screen()
        {
            Host.ResetHooks += () =>
            {
                width = 1920;
                height = 1080;
                fullScreenMode = FullScreenMode.FullScreenWindow;
                _safeArea = null;
            };
        }

        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static Resolution[] resolutions { get; set; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        private static Rect? _safeArea;

        /// <summary>The whole screen unless the host sets a device's safe area (until Host.Reset).</summary>
        public static Rect safeArea
        {
            get => _safeArea ?? new Rect(0f, 0f, width, height);
            set => _safeArea = value;
        }

        /// <summary>
        /// Screen.width and Screen.height change at once here, whereas Unity applies a resolution
        /// change at the end of the frame.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, string>();
                return _values;
            }
        }

        /// <summary>Forgets what was read, so the next call reads the file again (as a new process would).</summary>
        public static void Reload() => _values = null;

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static string GetString(string key) => GetString(key, "");

        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out string v) ? v : defaultValue;

        /// <summary>
        /// Each write goes to the file at once, whereas Unity keeps PlayerPrefs in memory until
        /// Save is called or the application quits.
        /// </summary>
        public static void SetString(string key, string value)
        {
            Values[key] = value;
            Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }
}
