// Stand-in of the Unity engine (not Unity): input, screen, application, player preferences, quality
// levels and resources, with only what the scripts use. The host feeds the input and sets the project's
// settings through the members marked (host).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Escape, Delete, Print, A, D, E, F, H, Q, R, S, W,
        UpArrow, DownArrow, RightArrow, LeftArrow, F1
    }

    public static class Input
    {
        private static HashSet<KeyCode> _held = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>(), _up = new HashSet<KeyCode>();
        private static bool[] _button = new bool[3], _buttonDown = new bool[3], _buttonUp = new bool[3];
        private static Vector3 _lastMousePosition;

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }

        public static bool GetKey(KeyCode key) => _held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => _up.Contains(key);
        public static bool GetMouseButton(int button) => _button[button];
        public static bool GetMouseButtonDown(int button) => _buttonDown[button];
        public static bool GetMouseButtonUp(int button) => _buttonUp[button];

        // Mouse X and Y are the pointer's movement since the last frame, scaled as Unity's default axes (0.1).
        public static float GetAxis(string axisName)
        {
            if (axisName == "Mouse X") return (mousePosition.x - _lastMousePosition.x) * 0.1f;
            if (axisName == "Mouse Y") return (mousePosition.y - _lastMousePosition.y) * 0.1f;
            throw new ArgumentException("Input Axis " + axisName + " is not setup.");
        }

        // (host) Input for the next frame: a key or button goes down or up, the pointer moves, the wheel turns.
        public static void SetKey(KeyCode key, bool down)
        {
            if (down && _held.Add(key)) _down.Add(key);
            if (!down && _held.Remove(key)) _up.Add(key);
        }

        public static void SetMouseButton(int button, bool down)
        {
            if (down && !_button[button]) _buttonDown[button] = true;
            if (!down && _button[button]) _buttonUp[button] = true;
            _button[button] = down;
        }

        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void Scroll(float delta) => mouseScrollDelta = new Vector2(0, delta);

        internal static void EndFrame()
        {
            _down.Clear();
            _up.Clear();
            _buttonDown = new bool[3];
            _buttonUp = new bool[3];
            mouseScrollDelta = Vector2.zero;
            _lastMousePosition = mousePosition;
        }

        internal static void Reset()
        {
            EndFrame();
            _held.Clear();
            _button = new bool[3];
            mousePosition = _lastMousePosition = Vector3.zero;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The host can set the width and height here. In Unity, Screen.width and Screen.height are
        /// read-only and report the window's size.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static bool fullScreen { get; set; }
    }

    public static class Application
    {
        /// <summary>
        /// This value can be set here, while Unity's Application.version is read-only.
        /// </summary>
        public static string version { get; set; } = "1.0";
        /// <summary>
        /// This only raises a flag for the host, whereas Unity's player closes the application.
        /// </summary>
        public static void Quit() => Player.QuitRequested = true;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public static class QualitySettings
    {
        private static int _level;
        /// <summary>
        /// These names can be set here. In Unity they are read-only and come from the project's
        /// quality settings.
        /// </summary>
        public static string[] names { get; set; } = { "Default" };
        public static int GetQualityLevel() => _level;
        /// <summary>
        /// The index is clamped to the range of names, and applyExpensiveChanges is ignored here.
        /// In Unity that flag decides whether costly changes such as anti-aliasing are applied.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => _level = Mathf.Clamp(index, 0, names.Length - 1);
        internal static void Reset() => _level = names.Length - 1;
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> _values = new Dictionary<string, object>();
        private static string _path = "PlayerPrefs.prefs";

        // (host) The file that Save writes and that is read back when the path is set.
        public static string path
        {
            get => _path;
            set
            {
                _path = value;
                _values.Clear();
                if (!File.Exists(value)) return;
                foreach (string line in File.ReadAllLines(value))
                {
                    string[] p = line.Split('\t');
                    _values[p[0]] = p[1] == "int" ? int.Parse(p[2], CultureInfo.InvariantCulture)
                        : p[1] == "float" ? float.Parse(p[2], CultureInfo.InvariantCulture) : (object)p[2];
                }
            }
        }

        public static bool HasKey(string key) => _values.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => _values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => _values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static void SetInt(string key, int value) => _values[key] = value;
        public static void SetFloat(string key, float value) => _values[key] = value;
        public static void DeleteAll() => _values.Clear();

        public static void Save() => File.WriteAllLines(_path, _values.Select(kv => kv.Key + "\t" +
            (kv.Value is int ? "int" : kv.Value is float ? "float" : "string") + "\t" + Convert.ToString(kv.Value, CultureInfo.InvariantCulture)));

        public static IEnumerable<KeyValuePair<string, object>> All => _values;
    }

    public static class Resources
    {
        // Loads from a Resources folder beside the program; null where there is no such file.
        public static T Load<T>(string path) where T : class
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file == null) return null;
            if (typeof(T) == typeof(UIElements.StyleSheet)) return new UIElements.StyleSheet { text = File.ReadAllText(file) } as T;
            // Any type other than StyleSheet gives null here, even when the file exists, whereas
            // Unity's Resources.Load loads assets of other types too.
            return null;
        }
    }

    internal static class Platform
    {
        internal static void Reset()
        {
            Screen.fullScreen = false;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            AudioListener.volume = 1f;
            QualitySettings.Reset();
            Random.generator = new System.Random(0);
        }
    }
}

namespace UnityEngine.Localization
{
    public class Locale
    {
        public string Identifier;
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalesProvider
    {
        public System.Collections.Generic.List<Locale> Locales { get; } = new System.Collections.Generic.List<Locale>();
    }

    public static class LocalizationSettings
    {
        public static Locale SelectedLocale { get; set; }
        public static LocalesProvider AvailableLocales { get; } = new LocalesProvider();
    }
}

// Namespaces that a script imports but uses nothing from.
namespace Unity.Mathematics { internal class Empty { } }
namespace UnityEngine.Rendering { internal class Empty { } }
namespace UnityEngine.Assertions { internal class Empty { } }
namespace UnityEngine.Events { internal class Empty { } }
