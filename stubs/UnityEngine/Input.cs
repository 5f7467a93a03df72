// Stand-in for the Unity engine (not on these machines): Input, Time, Cursor, Screen, Application, Debug and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> heldLastFrame = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static Vector2 pendingMouse, frameMouse;

        internal static void Hold(KeyCode k) => held.Add(k);
        internal static void Release(KeyCode k) => held.Remove(k);
        internal static void MoveMouse(float dx, float dy) => pendingMouse += new Vector2(dx, dy);

        /// <summary>Keys that went down or up since the last frame, and this frame's mouse movement.</summary>
        internal static void BeginFrame()
        {
            down.Clear();
            up.Clear();
            down.UnionWith(held.Except(heldLastFrame));
            up.UnionWith(heldLastFrame.Except(held));
            heldLastFrame.Clear();
            heldLastFrame.UnionWith(held);
            frameMouse = pendingMouse;
            pendingMouse = Vector2.zero;
        }

        internal static void Clear()
        {
            held.Clear(); heldLastFrame.Clear(); down.Clear(); up.Clear();
            pendingMouse = frameMouse = Vector2.zero;
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        /// <summary>
        /// Unity looks the name up in the Input Manager and throws for a button that is not set up;
        /// here only "Jump" (Space) answers and every other name gives false.
        /// </summary>
        public static bool GetButtonDown(string buttonName) => buttonName == "Jump" && GetKeyDown(KeyCode.Space);

        /// <summary>
        /// Unity smooths keyboard axes by the axis's sensitivity and gravity, so GetAxis ramps
        /// between 0 and 1; here it returns the raw value, jumping straight to 1, 0 or -1.
        /// </summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);

        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Axis(KeyCode.D, KeyCode.RightArrow) - Axis(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Axis(KeyCode.W, KeyCode.UpArrow) - Axis(KeyCode.S, KeyCode.DownArrow);
                case "Mouse X": return frameMouse.x;
                case "Mouse Y": return frameMouse.y;
                default: throw new ArgumentException($"Input Axis {axisName} is not setup.");
            }
        }

        static float Axis(KeyCode a, KeyCode b) => held.Contains(a) || held.Contains(b) ? 1f : 0f;
    }

    public static class Time
    {
        internal static double now, unscaledNow;
        public static float time => (float)now;
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed here; Unity reports the real window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Application
    {
        /// <summary>
        /// Unity closes the player (and ignores the call in the editor); here only a flag is set,
        /// which Engine.Wait checks to stop early.
        /// </summary>
        public static void Quit() => Engine.QuitRequested = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Print(Convert.ToString(message, CultureInfo.InvariantCulture));
        public static void LogWarning(object message) => Engine.Print("Warning: " + message);
        public static void LogError(object message) => Engine.Print("Error: " + message);
        public static void LogException(Exception exception) => Engine.Print("Exception: " + exception);
    }

    /// <summary>Floats kept in a text file (key=value a line), loaded at first use, written by Save.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, float> values;
        static string path = "playerprefs.txt";

        internal static string FilePath
        {
            get => path;
            set { path = value; values = null; }
        }

        static Dictionary<string, float> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, float>();
                if (File.Exists(path))
                    foreach (string line in File.ReadAllLines(path))
                    {
                        int eq = line.LastIndexOf('=');
                        if (eq > 0 && float.TryParse(line.Substring(eq + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
                            values[line.Substring(0, eq)] = v;
                    }
                return values;
            }
        }

        public static void SetFloat(string key, float value) => Values[key] = value;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out float v) ? v : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);

        public static void Save() =>
            File.WriteAllLines(path, Values.Select(kv => kv.Key + "=" + kv.Value.ToString("R", CultureInfo.InvariantCulture)));
    }
}
