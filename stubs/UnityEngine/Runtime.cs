// Stand-in for the Unity engine: Time, Debug, Application, input, screen, cursor, system info, layers, attributes and SceneManagement.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }
        /// <summary>The frames' own clock, unaffected by timeScale (the host decides how long a frame is).</summary>
        public static float realtimeSinceStartup { get; private set; }

        internal static void Advance(float dt)
        {
            realtimeSinceStartup += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            deltaTime = time = realtimeSinceStartup = 0;
            frameCount = 0;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception exception) { Console.Error.WriteLine(exception); }
    }

    public static class Application
    {
        static string _persistentDataPath;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        /// <summary>Not Unity's: set by Quit(); the host reads it and stops.</summary>
        public static bool quitRequested { get; internal set; }

        /// <summary>A folder under the user's home; moved by setting it or by the MONOCLES_DATA_PATH environment variable.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = _persistentDataPath ?? Environment.GetEnvironmentVariable("MONOCLES_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".monocles");
                Directory.CreateDirectory(path);
                return path;
            }
            set => _persistentDataPath = value;
        }

        public static void Quit() { quitRequested = true; }
        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
    }

    // Unity's key codes of the keyboard and the mouse (names and values as in Unity).
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270,
        KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304,
        RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
        AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public static class Input
    {
        static readonly Dictionary<KeyCode, int> _down = new Dictionary<KeyCode, int>();
        static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        // The pointer in screen pixels, set by the host (EngineHost.MoveMouse).
        public static Vector3 mousePosition { get; internal set; }

        internal static void Press(KeyCode key) { _down[key] = Time.frameCount + 1; _held.Add(key); }
        internal static void Release(KeyCode key) { _held.Remove(key); }
        internal static void Clear() { _down.Clear(); _held.Clear(); mousePosition = Vector3.zero; }

        public static bool GetKeyDown(KeyCode key) => _down.TryGetValue(key, out int f) && f == Time.frameCount;
        public static bool GetKey(KeyCode key) => _held.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
    }

    public static class Screen
    {
        public static Resolution[] resolutions { get; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        public static Resolution currentResolution { get; private set; } = resolutions[2];
        public static int width => currentResolution.width;
        public static int height => currentResolution.height;
        public static bool fullScreen { get; set; } = true;
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate = 0)
        {
            currentResolution = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate == 0 ? 60 : preferredRefreshRate };
            fullScreen = fullscreen;
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class SystemInfo
    {
        public static string graphicsDeviceName => "Stand-in graphics device";
        public static string processorType => Environment.ProcessorCount + "-core processor";
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
    }

    public struct LayerMask
    {
        static readonly string[] _names = new string[32];
        static LayerMask()
        {
            string[] named = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "ui1",
                "level 0", "level 1", "level 2", "level 3", "level 4",
                "level 0 walls", "level 1 walls", "level 2 walls", "level 3 walls", "level 4 walls", "half wall", "projectile" };
            named.CopyTo(_names, 0);
            _names[29] = "dialogs";
            _names[30] = "debug";
            _names[31] = "console";
        }
        public static int NameToLayer(string layerName) => Array.IndexOf(_names, layerName);
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MultilineAttribute : Attribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public readonly Type m_Type0; public RequireComponent(Type type) { m_Type0 = type; } }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; internal set; }
        public GameObject[] GetRootGameObjects() => Engine.Objects.Where(go => go.InScene && !go.SurvivesLoad && go.transform.parent == null).ToArray();
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.ActiveScene };
        /// <summary>Loads at the start of the next frame, as Unity does.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Engine.Scenes.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            Engine.PendingScene = sceneName;
        }
    }
}
