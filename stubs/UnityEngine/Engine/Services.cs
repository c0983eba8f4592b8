// Stand-in for Unity's Debug, Application, PlayerPrefs, Resources, Screen and QualitySettings (the Unity engine can't be had here).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static partial class Debug
    {
        static void Write(string kind, object message)
        {
            System.Console.Error.WriteLine(kind + (message == null ? "Null" : message.ToString()));
        }

        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(System.Exception exception) => Write("Exception: ", exception);
        public static void LogException(System.Exception exception, Object context) => Write("Exception: ", exception);
        /// <summary>
        /// Draws nothing here; Unity's DrawLine shows the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public static partial class Application
    {
        /// <summary>UNITY_PERSISTENT_DATA_PATH, else ~/.config/unity3d/Program; created when read.</summary>
        public static string persistentDataPath
        {
            get
            {
                string p = System.Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p))
                {
                    string home = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
                    p = Path.Combine(home, ".config", "unity3d", "Program");
                }
                Directory.CreateDirectory(p);
                return p;
            }
        }

        /// <summary>
        /// Both are fixed at true, unlike Unity, where isPlaying is false in edit mode and
        /// isFocused follows the window's focus.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static string version { get; set; } = "0.0.0";
        public static string productName { get; set; } = "Program";
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Both overloads only set StubHost.QuitRequested and ignore exitCode, unlike Unity, which
        /// shuts down the running player.
        /// </summary>
        public static void Quit() { StubHost.QuitRequested = true; }
        public static void Quit(int exitCode) { StubHost.QuitRequested = true; }

        /// <summary>
        /// Only logs the URL, where Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
    }

    /// <summary>Strings kept in persistentDataPath/PlayerPrefs.json, written on each change.</summary>
    public static partial class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        /// <summary>Read from the file on first use and whenever persistentDataPath changes.</summary>
        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = new Dictionary<string, string>();
                    try
                    {
                        if (File.Exists(FilePath))
                        {
                            values = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? values;
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogWarning("PlayerPrefs file unreadable: " + e.Message);
                    }
                }
                return values;
            }
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            // Unity's PlayerPrefs would keep this change in memory until Save or quit instead of
            // writing it to disk at once.
            Save();
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out string v) ? v : defaultValue;
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }
    }

    public static partial class Resources
    {
        static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>();

        /// <summary>Host-facing: make an object loadable under a Resources path.</summary>
        public static void Register(string path, Object obj) { registry[path] = obj; }

        public static T Load<T>(string path) where T : Object
        {
            // Only objects passed to Register are found, where Unity loads assets stored under
            // Resources folders.
            if (path == null || !registry.TryGetValue(path, out Object o)) return null;
            if (o is GameObject go && typeof(Component).IsAssignableFrom(typeof(T))) return go.GetComponent(typeof(T)) as T;
            return o as T;
        }

        /// <summary>Unity's built-in assets are not here: null unless the host registered one under that path.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object => Load<T>(path);
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public partial struct RefreshRate
    {
        public uint numerator;
        public uint denominator;
        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
    }

    public partial struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public RefreshRate refreshRateRatio { get; set; }
    }

    /// <summary>A fixed 1920x1080 60 Hz display.</summary>
    public static partial class Screen
    {
        static Resolution Make(int w, int h) => new Resolution { width = w, height = h, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };

        public static int width => 1920;
        public static int height => 1080;
        public static Resolution currentResolution => Make(1920, 1080);
        public static Resolution[] resolutions => new[] { Make(1280, 720), Make(1600, 900), Make(1920, 1080) };
        public static bool fullScreen { get; set; } = true;

        /// <summary>The display stays 1920x1080; the requested mode is kept.</summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, RefreshRate preferredRefreshRate)
        {
            fullScreen = fullscreenMode != FullScreenMode.Windowed;
        }
    }

    public static partial class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
