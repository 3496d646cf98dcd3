// Stand-in for the Unity engine: Time, Debug, Application, Screen, QualitySettings and Input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public const float FrameTime = 1f / 60f;
        static float s_TimeScale = 1;

        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get { return Engine.FrameCount; } }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = Math.Max(0, value); }
        }

        internal static void BeginFrame()
        {
            // Each frame counts as exactly 1/60 s here, whatever real time passed. In Unity,
            // unscaledDeltaTime and deltaTime come from the measured frame duration.
            unscaledDeltaTime = FrameTime;
            deltaTime = FrameTime * s_TimeScale;
            unscaledTime += unscaledDeltaTime;
            time += deltaTime;
            timeSinceLevelLoad += deltaTime;
        }

        internal static void Reset()
        {
            time = unscaledTime = deltaTime = unscaledDeltaTime = timeSinceLevelLoad = 0;
            s_TimeScale = 1;
            fixedDeltaTime = 0.02f;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Engine.Log(message == null ? "Null" : message.ToString()); }

        public static void LogWarning(object message) { Engine.Log("[warning] " + message); }

        public static void LogError(object message)
        {
            Engine.ErrorCount++;
            Engine.Log("[error] " + message);
        }

        public static void LogException(Exception e)
        {
            Engine.ErrorCount++;
            Engine.Log("[exception] " + e);
        }
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22,
        Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29,
        Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
        Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }

    public static class Application
    {
        static string s_DataPath;

        /// <summary>
        /// These are fixed values in this stub. Unity reports whether play mode is actually on and
        /// whether the editor is running.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }

        /// <summary>The project's Assets folder: the nearest one above the working or program folder.</summary>
        public static string dataPath
        {
            get
            {
                if (s_DataPath == null)
                    s_DataPath = FindAssets(Directory.GetCurrentDirectory()) ?? FindAssets(AppContext.BaseDirectory) ?? Path.GetFullPath("Assets");
                return s_DataPath;
            }
            set { s_DataPath = value; }
        }

        static string FindAssets(string dir)
        {
            for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
            {
                var candidate = Path.Combine(d.FullName, "Assets");
                if (Directory.Exists(Path.Combine(candidate, "Resources"))) return candidate;
            }
            return null;
        }

        /// <summary>The setting PERSISTENT_DATA_PATH (created if missing), else a folder in the user's home.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "unity-standin");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>The language of the process culture, as Unity names it.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture;
                while (!culture.IsNeutralCulture && culture.Parent != CultureInfo.InvariantCulture) culture = culture.Parent;
                var english = culture.EnglishName.Split(' ')[0];
                return Enum.TryParse(english, out SystemLanguage lang) ? lang : SystemLanguage.Unknown;
            }
        }

        /// <summary>
        /// Quit only broadcasts OnApplicationQuit once, sets a flag and logs it. In Unity a built
        /// player actually shuts down, and the call is ignored in the editor.
        /// </summary>
        public static void Quit()
        {
            if (Engine.QuitRequested) return;
            Engine.Broadcast("OnApplicationQuit");
            Engine.QuitRequested = true;
            Engine.Log("[quit]");
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;

        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen
    {
        static int s_Width = 1920, s_Height = 1080;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static bool fullScreen { get; set; } = true;

        public static Resolution currentResolution
        {
            get { return new Resolution { width = s_Width, height = s_Height, refreshRate = 60 }; }
        }

        /// <summary>The sizes this stand-in's display offers, each at 60 and 144 Hz as a monitor lists them.</summary>
        public static Resolution[] resolutions
        {
            get
            {
                var list = new List<Resolution>();
                foreach (var size in new[] { new Vector2Int(1280, 720), new Vector2Int(1600, 900), new Vector2Int(1920, 1080) })
                    foreach (var hz in new[] { 60, 144 })
                        list.Add(new Resolution { width = size.x, height = size.y, refreshRate = hz });
                return list.ToArray();
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = width;
            s_Height = height;
            fullScreen = fullscreen;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_PendingDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_PendingUp = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; internal set; }
        public static Vector2 mouseScrollDelta { get; internal set; }
        /// <summary>
        /// This is always true here, while Unity reports whether a mouse is actually attached.
        /// </summary>
        public static bool mousePresent { get { return true; } }

        internal static void SetKey(KeyCode key, bool down)
        {
            if (down && s_Held.Add(key)) s_PendingDown.Add(key);
            if (!down && s_Held.Remove(key)) s_PendingUp.Add(key);
        }

        internal static void SetAxis(string name, float value) { s_Axes[name] = value; }

        internal static void BeginFrame()
        {
            s_Down.Clear(); s_Down.UnionWith(s_PendingDown); s_PendingDown.Clear();
            s_Up.Clear(); s_Up.UnionWith(s_PendingUp); s_PendingUp.Clear();
        }

        internal static void EndFrame() { mouseScrollDelta = Vector2.zero; }

        internal static void Reset()
        {
            s_Held.Clear(); s_PendingDown.Clear(); s_PendingUp.Clear(); s_Down.Clear(); s_Up.Clear(); s_Axes.Clear();
            mousePosition = Vector3.zero;
            mouseScrollDelta = Vector2.zero;
        }

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
        public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }

        /// <summary>Unity's key names: "joystick button 3", "space", "a", "return" ...</summary>
        static KeyCode KeyFromName(string name)
        {
            const string joy = "joystick button ";
            if (name.StartsWith(joy)) return KeyCode.JoystickButton0 + int.Parse(name.Substring(joy.Length));
            if (Enum.TryParse(name.Replace(" ", ""), true, out KeyCode key)) return key;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        /// <summary>
        /// Only axes set through SetAxis exist, and any other name gives 0. Unity throws an
        /// ArgumentException for an axis not defined in its Input Manager.
        /// </summary>
        public static float GetAxis(string name) { return s_Axes.TryGetValue(name, out var v) ? v : 0; }
        /// <summary>
        /// The value is identical to GetAxis. In Unity, GetAxis applies the axis' sensitivity and
        /// gravity smoothing, which GetAxisRaw skips.
        /// </summary>
        public static float GetAxisRaw(string name) { return GetAxis(name); }

        static KeyCode[] ButtonKeys(string name)
        {
            // Just two button names are known, each with fixed keys; Unity reads buttons and their
            // keys from the project's Input Manager.
            switch (name)
            {
                case "Cancel": return new[] { KeyCode.Escape, KeyCode.JoystickButton1 };
                case "Submit": return new[] { KeyCode.Return, KeyCode.JoystickButton0 };
                default: throw new ArgumentException("Input Button " + name + " is not setup.");
            }
        }

        public static bool GetButton(string name) { return Array.Exists(ButtonKeys(name), GetKey); }
        public static bool GetButtonDown(string name) { return Array.Exists(ButtonKeys(name), GetKeyDown); }
        public static bool GetButtonUp(string name) { return Array.Exists(ButtonKeys(name), GetKeyUp); }
    }
}
