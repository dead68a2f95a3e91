// Stand-in for Unity's Application, Time, Debug, PlayerPrefs, Screen and LayerMask.
// persistentDataPath is the folder named by PERSISTENT_DATA_PATH (else ./persistent); PlayerPrefs
// persist in a file there; Debug writes to standard error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor, WindowsEditor, IPhonePlayer, Android, LinuxPlayer }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                // Unlike Unity, which uses a fixed folder for each platform, this resolves
                // PERSISTENT_DATA_PATH, or ./persistent, against the current directory and creates
                // the folder on every read.
                var path = Path.GetFullPath(Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? "persistent");
                Directory.CreateDirectory(path);
                return path;
            }
        }
        public static string temporaryCachePath { get { return persistentDataPath; } }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// These are fixed values, unlike Unity: the platform is always a Linux player, never the
        /// editor and never a mobile platform.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return false; } }
        public static string version { get { return "1.0"; } }
        public static string loadedLevelName { get; internal set; } = "";
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }

        /// <summary>
        /// Scenes are engine assets that are not written: loading "x_scene" makes a GameObject named after the scene,
        /// tagged and carrying the game's MonoBehaviour class named after it (common_scene -> CommonScene).
        /// </summary>
        public static void LoadLevelAdditive(string sceneName)
        {
            // For example, main_menu_scene splits into main, menu and scene, and becomes the tag
            // and class name MainMenuScene; the empty part from a doubled underscore adds nothing.
            string className = string.Concat(sceneName.Split('_').Select(p => p.Length == 0 ? p : char.ToUpperInvariant(p[0]) + p.Substring(1)));
            var go = new GameObject(sceneName) { tag = className };
            var script = Resources.FindScript(className);
            if (script != null) go.AddComponent(script); else Debug.LogWarning("No script for scene " + sceneName);
        }

        public static void LoadLevel(string sceneName)
        {
            // Unlike Unity, every root object is destroyed at once and none is kept across loads;
            // the queued destroys and the recorded exceptions are dropped too.
            EngineHost.Reset();
            loadedLevelName = sceneName;
            LoadLevelAdditive(sceneName);
        }
        public static void Quit() { Debug.Log("Application.Quit"); }
    }

    public static class Time
    {
        public const float FrameSeconds = 1f / 30f;
        /// <summary>
        /// Each frame is exactly 1/30 s of game time whatever timeScale says, and
        /// realtimeSinceStartup follows that game time rather than the wall clock as in Unity.
        /// </summary>
        public static float deltaTime { get { return FrameSeconds; } }
        public static float unscaledDeltaTime { get { return FrameSeconds; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get; private set; }
        public static float unscaledTime { get { return time; } }
        public static float realtimeSinceStartup { get { return time; } }
        public static float timeSinceLevelLoad { get { return time; } }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        internal static void Advance() { frameCount++; time += FrameSeconds; }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get { return true; } }
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception e) { LogException(e, null); }
        public static void LogException(Exception e, Object context)
        {
            EngineHost.Exceptions.Add(e);
            string where = context is Component c && c.gameObject != null ? " (in " + c.transform.root.name + ")" : "";
            Console.Error.WriteLine(e.GetType().FullName + ": " + e.Message + where + "\n" + e.StackTrace);
        }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(loadedFrom)
                        ? File.ReadAllLines(loadedFrom).Select(l => l.Split('\t')).Where(p => p.Length == 2)
                            .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => Uri.UnescapeDataString(p[1]))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        /// <summary>
        /// Each set rewrites the whole file at once, where Unity writes on Save or at quit.
        /// </summary>
        static void Set(string key, string value) { Values[key] = value; Save(); }
        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
        }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void SetInt(string key, int value) { Set(key, "i" + value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, "f" + value.ToString("R", CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, "s" + value); }
        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out var v) && v[0] == 'i' ? int.Parse(v.Substring(1), CultureInfo.InvariantCulture) : defaultValue;
        }
        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue(key, out var v) && v[0] == 'f' ? float.Parse(v.Substring(1), CultureInfo.InvariantCulture) : defaultValue;
        }
        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out var v) && v[0] == 's' ? v.Substring(1) : defaultValue;
        }
    }

    public static class QualitySettings { public static int vSyncCount { get; set; } }

    public static class Screen
    {
        public static int width { get; set; } = 640;
        public static int height { get; set; } = 1136;
        public static float dpi { get { return 326f; } }
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; }

    public struct LayerMask
    {
        // Unity's built-in layers, then the project's own (user layers start at 8)
        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Enemy" };
        public int value;
        public static int NameToLayer(string layerName)
        {
            int i = Array.IndexOf(builtIn, layerName);
            return i >= 0 && layerName != "" ? i : -1;
        }
        public static implicit operator int(LayerMask mask) { return mask.value; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] types;
        public RequireComponent(Type type) { types = new[] { type }; }
        public RequireComponent(Type type, Type type2) { types = new[] { type, type2 }; }
    }
}
