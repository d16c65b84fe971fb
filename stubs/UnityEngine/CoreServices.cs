// Stand-in for the Unity engine's services: Time, Input, Screen, Application, SystemInfo, Debug,
// PlayerPrefs (a file under Application.persistentDataPath), Resources and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's static services for a host that drives frames: internal Reset methods
    /// restore start values, Time.Advance moves time by a fixed step, and Input.Advance copies held
    /// buttons into the previous-frame set so Down and Up queries compare two frames. Debug prints
    /// through Engine.Print and raises Application.logMessageReceived; PlayerPrefs keeps JSON
    /// values in memory until Save writes one file.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }

    public static partial class Physics
    {
        internal static void Step(float dt) { Simulate(dt); }
        static partial void Simulate(float dt);
    }

    public static class Time
    {
        public const float FrameTime = 1f / 60f;
        public static float timeScale = 1f;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }
        /// <summary>
        /// Unlike Unity, which measures each frame's real duration, deltaTime here is always a
        /// fixed 1/60 s scaled by timeScale, so time grows by that much on each Advance.
        /// </summary>
        public static float deltaTime => FrameTime * timeScale;

        internal static void Reset()
        {
            timeScale = 1f;
            time = unscaledTime = 0;
            frameCount = 0;
        }

        internal static void Advance()
        {
            time += deltaTime;
            unscaledTime += FrameTime;
            frameCount++;
        }
    }

    public enum KeyCode { None, Space, Escape, Return, Mouse0 }

    public static class Input
    {
        static readonly HashSet<string> _now = new HashSet<string>();
        static readonly HashSet<string> _before = new HashSet<string>();

        /// <summary>
        /// Host-facing: holds or releases a key from the next frame on.
        /// </summary>
        public static void SetKey(KeyCode key, bool down) => SetButton(key.ToString(), down);

        public static void SetButton(string name, bool down)
        {
            if (down) _now.Add(name);
            else _now.Remove(name);
        }

        public static bool GetKey(KeyCode key) => GetButton(key.ToString());
        public static bool GetKeyDown(KeyCode key) => GetButtonDown(key.ToString());
        public static bool GetKeyUp(KeyCode key) => GetButtonUp(key.ToString());
        /// <summary>
        /// An unknown name simply gives false here, whereas Unity throws ArgumentException for a
        /// button not set up in its input manager.
        /// </summary>
        public static bool GetButton(string name) => _now.Contains(name);
        public static bool GetButtonDown(string name) => _now.Contains(name) && !_before.Contains(name);
        public static bool GetButtonUp(string name) => !_now.Contains(name) && _before.Contains(name);

        internal static void Advance()
        {
            _before.Clear();
            _before.UnionWith(_now);
        }

        internal static void Reset()
        {
            _now.Clear();
            _before.Clear();
        }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; set; }
        public static int height { get; set; }
        public static Rect safeArea { get; set; }
        public static ScreenOrientation orientation { get; set; }
        public static int sleepTimeout { get; set; }

        internal static void Reset()
        {
            // Unlike Unity, where width and height are read-only and come from the device, here
            // they start at 1080 by 1920 and any caller may set them.
            width = 1080;
            height = 1920;
            safeArea = new Rect(0, 0, width, height);
            orientation = ScreenOrientation.Portrait;
            sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    public enum RuntimePlatform { Android, IPhonePlayer, WindowsEditor, LinuxPlayer }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static int targetFrameRate { get; set; }
        public static string persistentDataPath { get; private set; } = "savedata";
        public static string identifier => "com.selrinia.looper";
        public static RuntimePlatform platform => RuntimePlatform.Android;

        public static void OpenURL(string url) => Engine.Print("OpenURL: " + url);
        public static void Quit() => Engine.Quit();

        internal static void Reset(string dataPath)
        {
            persistentDataPath = dataPath;
            Directory.CreateDirectory(dataPath);
            logMessageReceived = null;
            targetFrameRate = 0;
        }

        internal static void Raise(string message, string stackTrace, LogType type) =>
            logMessageReceived?.Invoke(message, stackTrace, type);
    }

    public static class SystemInfo
    {
        public static string deviceModel { get; set; } = "Host";
    }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);

        public static void LogException(Exception exception)
        {
            Engine.Print("Exception: " + exception);
            Application.Raise(exception.Message, exception.StackTrace ?? string.Empty, LogType.Exception);
        }

        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            Engine.Print(type == LogType.Log ? "Log: " + text : type + ": " + text);
            Application.Raise(text, string.Empty, type);
        }
    }

    /// <summary>
    /// Values live in memory and reach the file under persistentDataPath on Save (and on quit).
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> _values = new Dictionary<string, JsonElement>();

        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        internal static void Load()
        {
            _values = File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                : new Dictionary<string, JsonElement>();
        }

        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(_values));

        static void Set(string key, object value) => _values[key] = JsonSerializer.SerializeToElement(value);

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? string.Empty);

        public static int GetInt(string key, int defaultValue = 0) =>
            _values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0) =>
            _values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            _values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;

    }

    public class TextAsset : Object
    {
        public string text { get; }
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);

        public TextAsset(string text) { this.text = text; }
    }

    /// <summary>
    /// Prefabs registered by the host (Engine.MakePrefab), and text files from the Resources folder
    /// copied beside the program.
    /// </summary>
    public static class Resources
    {
        public static Object Load(string path) => Load<Object>(path);

        public static T Load<T>(string path) where T : Object
        {
            Object prefab = Engine.LoadPrefab(path);
            if (prefab is T found) return found;
            if (prefab is GameObject g && typeof(Component).IsAssignableFrom(typeof(T))) return g.GetComponent<T>();
            if (prefab == null && typeof(T).IsAssignableFrom(typeof(TextAsset)))
            {
                string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? string.Empty);
                string file = Directory.Exists(folder)
                    ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault()
                    : null;
                if (file != null) return (T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            }
            return null;
        }
    }
}
